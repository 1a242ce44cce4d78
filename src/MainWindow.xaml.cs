using System.Windows;

namespace SyteLio
{
    /// <summary>
    /// App.xaml's start window. The agent runs in the background, so the window stays hidden.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
