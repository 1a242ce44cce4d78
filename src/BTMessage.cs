using System.Runtime.Serialization;

///--------------------------------------------------------------------------
// File Name    : BTMessage.cs
// Description  : Used to Send and Receive JSON messages of Bluetooth.
///--------------------------------------------------------------------------

//Namespace Name : SyteLio
namespace SyteLio
{
	/// <summary>
	///  BTMessage class defines variables which are used to send and receive data about 
	///  Different Modes through bluetooth.
	/// </summary>
	[DataContract]
	public class BTMessage
	{
		/// <summary>
		/// BTMessage constructor initializes the BTMessage object with default values
		/// </summary>
		public BTMessage()
		{
			// Every field starts empty rather than null, so an unset field is written as "" in the
			// JSON instead of null.
			this.message = "";
			this.request = "";
			this.availability = "";
			// These Wi-Fi fields are sent as plain text in the JSON.
			this.ssid = "";
			this.bssid = "";
			// The password goes into the message unencrypted, in the same way as the other fields.
			this.password = "";
			this.result = "";
		}

		/// <summary>
		/// Message property denotes the type of message
		/// </summary>
		[DataMember]
		public string message { get; set; }

		/// <summary>
		/// Request property denotes the request type
		/// </summary>
		[DataMember]
		public string request { get; set; }

		/// <summary>
		/// Availability property denotes whether feature is available or not
		/// </summary>
		[DataMember]
		public string availability { get; set; }

		/// <summary>
		/// SSID contains the wi-fi or wi-fi p2p SSID
		/// </summary>
		[DataMember]
		public string ssid { get; set; }

		/// <summary>
		/// bssid contains the wi-fi  or wi-fi p2p BSSID
		/// </summary>
		[DataMember]
		public string bssid { get; set; }

		/// <summary>
		/// password contains wi-fi or wi-fi p2p password
		/// </summary>
		[DataMember]
		public string password { get; set; }

		/// <summary>
		/// result contains the results of operations
		/// </summary>
		[DataMember]
		public string result { get; set; }
	}
}
