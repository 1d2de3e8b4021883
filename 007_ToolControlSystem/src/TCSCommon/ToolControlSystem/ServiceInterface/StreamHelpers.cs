using System.IO;
using System.IO.Compression;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.ServiceInterface
{
	public static class StreamHelpers
	{
		public enum StreamingOptions
		{
			GZip,
			BinaryFormatter,
			JsonOnly
		}

		public static Stream CreateStream<T>(T data, WcfServiceInfo serviceInfo)
		{
			var outputStream = new MemoryStream();

			StreamingOptions streamingOption = GetStreamingOption(serviceInfo);

			switch (streamingOption)
			{
				case StreamingOptions.GZip:
					using (var gzipStream = new GZipStream(outputStream, CompressionMode.Compress, true))
					{
						WriteJsonToStream(gzipStream);
					}
					break;
				case StreamingOptions.BinaryFormatter:
					new BinaryFormatter().Serialize(outputStream, data);
					break;
				case StreamingOptions.JsonOnly:
					WriteJsonToStream(outputStream);
					break;
			}

			outputStream.Flush();
			outputStream.Position = 0;

			return outputStream;

			void WriteJsonToStream(Stream stream)
			{
				using (var streamWriter = new StreamWriter(stream, Encoding.UTF8, 4096, true))
				using (var jsonWriter = new JsonTextWriter(streamWriter))
				{
					var serializer = new JsonSerializer();
					serializer.Serialize(jsonWriter, data);
					jsonWriter.Flush();
				}
			}
		}

		public static StreamingOptions GetStreamingOption(WcfServiceInfo serviceInfo)
		{
			return GetStreamingOption(serviceInfo.DisableGZipStreaming, serviceInfo.DisableBinaryFormatterStreaming);
		}

		public static StreamingOptions GetStreamingOption(ServicePreferences servicePreferences)
		{
			return GetStreamingOption(servicePreferences.DisableGZipStreaming, servicePreferences.DisableBinaryFormatterStreaming);
		}

		static StreamingOptions GetStreamingOption(bool disableGzip, bool disableBinaryFormatter)
		{
			if (!disableGzip)
			{
				return StreamingOptions.GZip;
			}
			if (!disableBinaryFormatter)
			{
				return StreamingOptions.BinaryFormatter;
			}
			return StreamingOptions.JsonOnly;
		}

		public class StreamReceiver
		{
			readonly StreamingOptions mStreamingOption;
			BinaryFormatter mBinaryFormatter;

			public StreamReceiver(WcfServiceInfo serviceInfo)
			{
				mStreamingOption = GetStreamingOption(serviceInfo);
			}

			public StreamReceiver(ServicePreferences servicePreferences)
			{
				mStreamingOption = GetStreamingOption(servicePreferences);
			}

			public T ExtractData<T>(Stream stream)
			{
				switch (mStreamingOption)
				{
					case StreamingOptions.GZip:
						using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress))
						{
							return ReadJsonFromStream(gzipStream);
						}
					case StreamingOptions.BinaryFormatter:
						if (mBinaryFormatter == null)
						{
							mBinaryFormatter = new BinaryFormatter();
						}
						return (T)mBinaryFormatter.Deserialize(stream);
					case StreamingOptions.JsonOnly:
						return ReadJsonFromStream(stream);
				}

				return default;

				T ReadJsonFromStream(Stream jsonStream)
				{
					using (var streamReader = new StreamReader(jsonStream))
					using (var jsonReader = new JsonTextReader(streamReader))
					{
						var serializer = new JsonSerializer();
						return serializer.Deserialize<T>(jsonReader);
					}
				}
			}
		}
	}
}
