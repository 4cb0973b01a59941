// Stand-in for PlayFab SDK: JsonWrapper serialises with System.Text.Json, public fields included.
using System.Text.Encodings.Web;
using System.Text.Json;

namespace PlayFab.Json
{
	public static class JsonWrapper
	{
		private static readonly JsonSerializerOptions options = new JsonSerializerOptions
		{
			IncludeFields = true,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
		};

		public static string SerializeObject(object obj)
		{
			return obj == null ? "null" : JsonSerializer.Serialize(obj, obj.GetType(), options);
		}

		public static T DeserializeObject<T>(string json)
		{
			return JsonSerializer.Deserialize<T>(json, options);
		}
	}
}
