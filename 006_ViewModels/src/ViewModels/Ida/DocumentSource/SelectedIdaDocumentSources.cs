/*
 * Keeps a set of selected document sources and moves it through JSON. ToJson writes each entry's
 * Id, since the name is not serialized. FromJson reads the Ids back and fills each name from the
 * current source settings. ToDisplayString lists those names, one per line.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class SelectedIdaDocumentSourcesDM
    {
        public HashSet<SelectableIaDocumentSourceDM> SelectedSources { get; set; } = [];

        public static string ToJson(SelectedIdaDocumentSourcesDM sources)
        {
            return JsonConvert.SerializeObject(sources.SelectedSources);
        }

        /// <summary>
        /// Ids with no match in idaDocumentSourceSettings are dropped, so the result can hold fewer
        /// entries than the JSON. Each name comes from the first source with that Id.
        /// </summary>
        public static SelectedIdaDocumentSourcesDM FromJson(string json, List<IBaseIdaDocumentSourceDM> idaDocumentSourceSettings)
        {
            SelectedIdaDocumentSourcesDM selectedSources = new()
            {
                SelectedSources = FromJson(json)
            };

            // We need to hydrate the display name.
            SelectedIdaDocumentSourcesDM res = new();
            foreach (SelectableIaDocumentSourceDM selected in selectedSources.SelectedSources)
            {
                string id = selected.Id;
                IBaseIdaDocumentSourceDM? source = idaDocumentSourceSettings.Find(s => s.Id == id);
                if (source is not null)
                {
                    res.SelectedSources.Add(new SelectableIaDocumentSourceDM()
                    {
                        Id = id,
                        NameRef = source.Name
                    });
                }
            }

            return res;
        }

        /// <summary>
        /// A null json is passed on as an empty string, and a null deserialization result becomes
        /// an empty set.
        /// </summary>
        public static HashSet<SelectableIaDocumentSourceDM> FromJson(string json)
        {
            return JsonConvert.DeserializeObject<HashSet<SelectableIaDocumentSourceDM>>(json ?? string.Empty) ?? [];
        }

        /// <summary>
        /// Each name is followed by a line break. Two sources A and B therefore give "A", newline,
        /// "B", newline, ending with a trailing line break.
        /// </summary>
        public static string ToDisplayString(string json, List<IBaseIdaDocumentSourceDM> idaDocumentSourceSettings)
        {
            SelectedIdaDocumentSourcesDM selectedSources = FromJson(json, idaDocumentSourceSettings);

            StringBuilder bob = new();
            foreach (SelectableIaDocumentSourceDM aaa in selectedSources.SelectedSources)
            {
                _ = bob.AppendLine(aaa.NameRef);
            }

            return bob.ToString();
        }
    }
}
