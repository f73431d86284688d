/*
 * Turns a decoded attribute map into the list of selectable chat models by handing each models
 * entry to ChatModelOption.from and keeping only the options it returns.
 */
using Acheron;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia
{
    /// <summary>
    /// 对话模型列表的响应。
    /// </summary>
    public record ChatModelList
    (
        List<ChatModelOption> models
    )
    {
        public static ChatModelList from(Dictionary<string, object> atts)
        {
            // OfType drops the nulls returned for keyless entries, so three maps with one lacking
            // a key yield two options.
            var models = atts.maps("models")?.Select(ChatModelOption.from).OfType<ChatModelOption>().ToList();
            return new ChatModelList(models ?? new List<ChatModelOption>());
        }
    }

    /// <summary>
    /// 一个可选的对话模型。
    /// </summary>
    public record ChatModelOption
    (
        string key,
        string name,
        double multiple,
        List<string> thinking
    )
    {
        public static ChatModelOption? from(Dictionary<string, object> atts)
        {
            var key = atts.@string("key");
            // Only the key is required; name falls back to the key and multiple to 1.
            if (key == null) return null;
            return new ChatModelOption
            (
                key,
                atts.@string("name") ?? key,
                atts.@double("multiple") ?? 1,
                atts.strings("thinking") ?? new List<string>()
            );
        }
    }
}
