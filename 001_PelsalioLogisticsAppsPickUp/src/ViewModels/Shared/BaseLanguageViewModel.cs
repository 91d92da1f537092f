/*
 * Offers a fixed list of UI languages, each pairing a two-letter culture code with a function that
 * reads its display name from the localized resources. Because the names are read when needed,
 * they follow whatever culture is active. CurrentLanguage exposes the active culture's name as a
 * LocalizedString. ChangeLanguageCommand lists the names in an action sheet; picking one stores
 * its code in Settings.Language and switches LocalizationResourceManager to that culture.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Preferences;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Services.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Shared {
    public class BaseLanguageViewModel {
        internal List<(Func<string> name, string code)> LanguageMapping { get; } = new List<(Func<string>, string)>()
        {
            { (() => AppResources.EnglishText, "en") },
            { (() => AppResources.NorwegianText, "nb" ) }, 
            { (() => AppResources.PolishText, "pl" ) }, 
        };

        public ICommand ChangeLanguageCommand { get; }
        public LocalizedString CurrentLanguage { get; }
        public BaseLanguageViewModel() {
            CurrentLanguage = new LocalizedString(()
			   => GetCurrentLanguageName());

            ChangeLanguageCommand = new Xamarin.CommunityToolkit.ObjectModel.AsyncCommand(ChangeLanguage);
        }

        string GetCurrentLanguageName()
        {
            // A culture code not in the list gives the default tuple, whose name function is null,
            // so the culture's own DisplayName is returned instead.
            var name =
                LanguageMapping
                .SingleOrDefault(m => m.code == LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName)
                .name;
            return name == null ? LocalizationResourceManager.Current.CurrentCulture.DisplayName : name();
        }

        async Task ChangeLanguage()
        {
            var selectedName = await Application.Current.MainPage.DisplayActionSheet(AppResources.ChooseLanguageText, null, null, LanguageMapping.Select(m => m.name()).ToArray());
            // A null result leaves both the active culture and the stored setting unchanged.
            if(selectedName == null) return;
            // Entries are matched by their name in the current culture, so Single throws if no
            // entry or more than one entry has the chosen name.
            var code = LanguageMapping.Single(m => m.name() == selectedName).code;
            Settings.Language = code;

            LocalizationResourceManager.Current.CurrentCulture = code == null ? CultureInfo.CurrentCulture : new CultureInfo(code);
        }

        /// <summary>
        /// Does the same switch as the command, for callers that already hold a display name, which
        /// must match exactly one entry in the current culture.
        /// </summary>
        protected void ChangeLanguage(string selectedName)
        {
            var code = LanguageMapping.Single(m => m.name() == selectedName).code;
            Settings.Language = code;

            LocalizationResourceManager.Current.CurrentCulture = code == null ? CultureInfo.CurrentCulture : new CultureInfo(code);
        }
    }
}
