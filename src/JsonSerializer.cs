using LogManagerNameSpace;
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

///--------------------------------------------------------------------------
// File Name    : JsonSerializer.cs
// Description  : JSON Serialization/Deserialization operations is handled in this file.
///--------------------------------------------------------------------------

// Namespace Name : SyteLio
namespace SyteLio
{
	/// <summary>
	/// Json serializer is used to Serialize and Deserialize the messages
	/// </summary>
	public static class JsonSerializer
	{
		/// <summary>
		/// Serialize is used to convert dotnet object to Json string.
		/// </summary>
		/// <param name="obj"> to get the object to serialize</param>
		/// <param name="type">to get meta data of obj object</param>
		public static string Serialize(object obj, Type type)
		{
			// Any failure while writing the object is logged and turned into a null return, so
			// callers must check for null rather than catch exceptions.
			try
			{
				MemoryStream memStream = new MemoryStream();
				// The serializer is built from the type argument, not from obj.GetType(), so obj
				// must match that data contract type.
				DataContractJsonSerializer serializer = new DataContractJsonSerializer(type);
				serializer.WriteObject(memStream, obj);
				// The stream is rewound because WriteObject leaves the position at the end, and
				// reading from there would give an empty string.
				memStream.Position = 0;
				// The reader decodes the UTF-8 bytes that DataContractJsonSerializer writes.
				StreamReader rd = new StreamReader(memStream);
				return rd.ReadToEnd();
			}
			catch (Exception ex)
			{
				LogManager.Instance.Log("Serialize - " + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Deserialize is used to convert Json string to dotnet object
		/// </summary>
		/// <typeparam name="T">To Return the object which is converted from JSON string </typeparam>
		/// <param name="jsonString">jsonString to Deserialize</param>
		/// <returns> dot net object after Deserialize</returns>
		public static T Deserialize<T>(string jsonString) where T : class
		{
			// A null jsonString makes GetBytes throw, and malformed JSON makes ReadObject throw;
			// both are logged and give null.
			try
			{
				//create an instance of the type of object
				DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof(T));

				//create a stream out of the sting
				byte[] strBytes = Encoding.UTF8.GetBytes(jsonString);
				// The stream is only disposed on success, so a failed read leaves it to the
				// garbage collector.
				MemoryStream strStream = new MemoryStream(strBytes);

				//do the deserialization and get the result
				T result = ds.ReadObject(strStream) as T;

				// clean up the stream
				strStream.Dispose();
				return result;
			}
			catch (Exception ex)
			{
				LogManager.Instance.Log("Deserialize - Exception = " + ex.Message);
				return null;
			}
		}
	}
	
}
