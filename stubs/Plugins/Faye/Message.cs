// Stand-in of the Faye client's Message (namespace Faye): the data of a publish, a LitJson
// JsonData object filled through its indexer and written with ToJson.
using LitJson;

namespace Faye
{
    public class Message : JsonData
    {
        public Message()
        {
            SetJsonType(JsonType.Object);
        }
    }
}
