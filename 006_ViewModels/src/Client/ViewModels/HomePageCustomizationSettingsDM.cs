/*
 * Converts home page customization settings between JSON text and a typed object, and renders them
 * as readable text. The object starts from fixed default lists of named components; FromJson
 * overlays the enabled flags from stored JSON onto those defaults. ToJson goes the other way,
 * merging the object's flags into an existing JSON document so that properties and components the
 * class does not model are kept. The two Update overloads do the per-component matching by Name
 * for each direction.
 */
using Selrodex.UnifiedClient.Resources;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Dynamic;
using System.Text;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class HomePageCustomizationSettingsDM
    {
        /// <summary>
        /// Used both as the property's initial value and as the fallback when the JSON deserializes
        /// to null.
        /// </summary>
        public const bool AskIdaPrimaryDefault = true;

        /// <summary>
        /// Always starts from a fresh default object, so the result keeps the default component
        /// names and order. Only the Enabled flags of names already present in the defaults are
        /// taken from the JSON.
        /// </summary>
        public static HomePageCustomizationSettingsDM FromJson(string sourceJson)
        {
            HomePageCustomizationSettingsDM destinationSettings = new HomePageCustomizationSettingsDM();
            // A null string skips parsing and returns the defaults unchanged.
            if (sourceJson != null)
            {
                HomePageCustomizationSettingsDM jsonSettings = JsonConvert.DeserializeObject<HomePageCustomizationSettingsDM>(sourceJson);

                jsonSettings?.SearchBar?.ForEach(searchBarItem => Update(destinationSettings.SearchBar, searchBarItem));
                // The null-conditional makes this a nullable bool, so a JSON literal "null" also
                // yields true.
                destinationSettings.AskIdaPrimary = jsonSettings?.AskIdaPrimary ?? AskIdaPrimaryDefault;
                jsonSettings?.ActionButtons?.ForEach(actionButton => Update(destinationSettings.ActionButtons, actionButton));
                jsonSettings?.Widgets?.ForEach(widget => Update(destinationSettings.Widgets, widget));
            }

            return destinationSettings;
        }

        /// <summary>
        /// When destinationJson is null, the settings object is serialized as is. Otherwise it is
        /// parsed as an ExpandoObject, so unknown properties survive the round trip.
        /// </summary>
        public static string ToJson(HomePageCustomizationSettingsDM sourceSettings, string destinationJson)
        {
            dynamic jsonHomePage = destinationJson != null ? JsonConvert.DeserializeObject<ExpandoObject>(destinationJson) : null;

            if (jsonHomePage != null)
            {
                ((IDictionary<string, object>)jsonHomePage).TryGetValue(nameof(ActionButtons), out object jsonActionsValue);
                // A missing ActionButtons key leaves the out value null, which becomes an empty
                // list; every source button is then appended.
                List<dynamic> jsonActions = (List<dynamic>)jsonActionsValue ?? new List<dynamic>();
                sourceSettings.ActionButtons.ForEach(actionButton => Update(jsonActions, actionButton));
                jsonHomePage.ActionButtons = jsonActions;

                ((IDictionary<string, object>)jsonHomePage).TryGetValue(nameof(Widgets), out object jsonWidgetsValue);
                List<dynamic> jsonWidgets = (List<dynamic>)jsonWidgetsValue ?? new List<dynamic>();
                sourceSettings.Widgets.ForEach(widget => Update(jsonWidgets, widget));
                jsonHomePage.Widgets = jsonWidgets;

                // SearchBar is read through ContainsKey rather than TryGetValue, with the same
                // outcome: a missing key gives an empty list to merge into.
                List<dynamic> jsonSearchBar = new List<dynamic>();
                if (((IDictionary<string, object>)jsonHomePage).ContainsKey(nameof(SearchBar)))
                {
                    jsonSearchBar = jsonHomePage.SearchBar;
                }
                sourceSettings.SearchBar.ForEach(searchBarItem => Update(jsonSearchBar, searchBarItem));
                jsonHomePage.SearchBar = jsonSearchBar;

                // Overwrites the stored value unconditionally, unlike the component lists, which
                // are merged.
                jsonHomePage.AskIdaPrimary = sourceSettings.AskIdaPrimary;
            }

            return jsonHomePage != null ? (string)JsonConvert.SerializeObject(jsonHomePage) : JsonConvert.SerializeObject(sourceSettings);
        }

        /// <summary>
        /// A null json gives the default settings text. Each line reads "title: True" or "title:
        /// False", under section headings.
        /// </summary>
        public static string ToDisplayString(string json)
        {
            HomePageCustomizationSettingsDM destinationSettings = FromJson(json);
            StringBuilder displaySettingsSB = new StringBuilder();
            displaySettingsSB.AppendLine(Strings.SearchBar);
            foreach (HomePageComponentDM searchBarItem in destinationSettings.SearchBar)
            {
                displaySettingsSB.AppendLine($"{HomepageComponentTitle(searchBarItem.Name)}: {searchBarItem.Enabled}");
            }
            displaySettingsSB.AppendLine(Strings.ActionButtons);
            foreach (HomePageComponentDM actionButton in destinationSettings.ActionButtons)
            {
                displaySettingsSB.AppendLine($"{HomepageComponentTitle(actionButton.Name)}: {actionButton.Enabled}");
            }
            displaySettingsSB.AppendLine();
            displaySettingsSB.AppendLine(Strings.Widgets);
            foreach (HomePageComponentDM widget in destinationSettings.Widgets)
            {
                displaySettingsSB.AppendLine($"{HomepageComponentTitle(widget.Name)}: {widget.Enabled}");
            }

            return displaySettingsSB.ToString();
        }

        public static string HomepageComponentTitle(string name)
        {
            // Names with no mapping are shown as they are, so "notes" displays as "notes".
            return name switch
            {
                "askIda" => Strings.AskIda,
                "search" => Strings.Search,
                "startCall" => Strings.NewMeeting,
                "captureImagesAndVideo" => Strings.OpenCamera,
                "startChat" => Strings.OpenChat,
                "upcomingEvents" => Strings.UpcomingEvents,
                "myCollections" => Strings.MyCollections,
                "allCollections" => Strings.AllCollections,
                "favoriteContacts" => Strings.Favorites,
                _ => name,
            };
        }

        /// <summary>
        /// These default names decide which components FromJson accepts and the order they are
        /// listed in.
        /// </summary>
        public List<HomePageComponentDM> SearchBar { get; set; } = new List<HomePageComponentDM>()
        {
            new HomePageComponentDM() { Name = "askIda", Enabled = true},
            new HomePageComponentDM() { Name = "search", Enabled = true},
        };
        public bool AskIdaPrimary { get; set; } = AskIdaPrimaryDefault;
        public List<HomePageComponentDM> ActionButtons { get; set; } = new List<HomePageComponentDM>()
        {
            new HomePageComponentDM() { Name = "startCall", Enabled = true},
            new HomePageComponentDM() { Name = "captureImagesAndVideo", Enabled = true},
            new HomePageComponentDM() { Name = "startChat", Enabled = true},
        };
        public List<HomePageComponentDM> Widgets { get; set; } = new List<HomePageComponentDM>()
        {
            new HomePageComponentDM() { Name = "myCollections", Enabled = false},
            new HomePageComponentDM() { Name = "upcomingEvents", Enabled = false},
            new HomePageComponentDM() { Name = "allCollections", Enabled = false},
            new HomePageComponentDM() { Name = "favoriteContacts", Enabled = false},
        };

        /// <summary>
        /// Names not found in the list are ignored, so the typed list never grows. With duplicate
        /// names, Find changes only the first match.
        /// </summary>
        internal static void Update(List<HomePageComponentDM> components, HomePageComponentDM newComponent)
        {
            HomePageComponentDM existingComponent = components.Find(c => c.Name == newComponent.Name);
            if (existingComponent != null)
            {
                existingComponent.Enabled = newComponent.Enabled;
            }
        }

        /// <summary>
        /// Unlike the typed overload, an unmatched component is appended, so a new default reaches
        /// the stored JSON. Matching is on Name and is case-sensitive.
        /// </summary>
        internal static void Update(List<dynamic> components, HomePageComponentDM newComponent)
        {
            dynamic existingComponent = components.Find(c => c.Name == newComponent.Name);

            //Existing component being updated.
            if (existingComponent != null)
            {
                existingComponent.Enabled = newComponent.Enabled;
            }
            //New component being added.
            else
            {
                components.Add(newComponent);
            }
        }
    }
}
