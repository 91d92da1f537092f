// Stand-in for Xamarin.CommunityToolkit (not served here): LocalizationResourceManager,
// LocalizedString and the {xct:Translate} markup extension.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>
    /// Texts of the current culture. A culture change raises PropertyChanged for every property,
    /// so each binding to the indexer reads its text again.
    /// </summary>
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        ResourceManager resourceManager;
        CultureInfo currentCulture = CultureInfo.CurrentUICulture;

        public static LocalizationResourceManager Current { get; } = new LocalizationResourceManager();

        public event PropertyChangedEventHandler PropertyChanged;

        public void Init(ResourceManager resource) => resourceManager = resource;

        public string this[string text] => resourceManager.GetString(text, CurrentCulture);

        public CultureInfo CurrentCulture
        {
            get => currentCulture;
            set
            {
                currentCulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }
    }

    /// <summary>
    /// A text read again on every culture change. It listens to the manager only while something
    /// listens to it, so strings read once and dropped are not kept alive.
    /// </summary>
    public class LocalizedString : INotifyPropertyChanged
    {
        readonly Func<string> generator;
        PropertyChangedEventHandler propertyChanged;

        public LocalizedString(Func<string> generator) => this.generator = generator;

        public string Localized => generator();

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                if (propertyChanged == null)
                    LocalizationResourceManager.Current.PropertyChanged += OnCultureChanged;
                propertyChanged += value;
            }
            remove
            {
                propertyChanged -= value;
                if (propertyChanged == null)
                    LocalizationResourceManager.Current.PropertyChanged -= OnCultureChanged;
            }
        }

        void OnCultureChanged(object sender, PropertyChangedEventArgs e) =>
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Localized)));
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    /// <summary>
    /// {xct:Translate Key}: a one-way binding to LocalizationResourceManager.Current[Key].
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider) =>
            new Binding($"[{Text}]", BindingMode.OneWay, source: LocalizationResourceManager.Current);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
