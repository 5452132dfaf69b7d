// Stand-in for WPFLocalizeExtension, which the package registry does not serve: the dictionary's
// culture, and {lex:Loc Assembly:Dictionary:Key}, which reads Key from the resources
// Assembly.Properties.Dictionary of that assembly in that culture.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://wpflocalizeextension.codeplex.com", "WPFLocalizeExtension.Extensions")]

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        /// <summary>
        /// When set, a new Culture becomes the current thread's culture too.
        /// </summary>
        public bool SetCurrentThreadCulture { get; set; }

        public CultureInfo Culture
        {
            get
            {
                return _culture;
            }
            set
            {
                _culture = value;
                if (SetCurrentThreadCulture)
                {
                    Thread.CurrentThread.CurrentCulture = value;
                    Thread.CurrentThread.CurrentUICulture = value;
                }
            }
        }
    }
}

namespace WPFLocalizeExtension.Extensions
{
    using WPFLocalizeExtension.Engine;

    [MarkupExtensionReturnType(typeof(object))]
    public class LocExtension : MarkupExtension
    {
        public LocExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetLocalizedValue<object>(Key);
        }

        /// <summary>
        /// Reads "Assembly:Dictionary:Key" in LocalizeDictionary.Instance.Culture.
        /// </summary>
        public static T GetLocalizedValue<T>(string key)
        {
            string[] parts = key.Split(':');
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0]) ?? Assembly.Load(parts[0]);
            ResourceManager resources = new ResourceManager(parts[0] + ".Properties." + parts[1], assembly);
            return (T)resources.GetObject(parts[2], LocalizeDictionary.Instance.Culture);
        }
    }
}
