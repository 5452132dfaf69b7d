/*
 * Looks up a localized value by building the key "CallingAssemblyName:Resources:key" and passing
 * it to the localization extension.
 */
using System.Reflection;
using WPFLocalizeExtension.Extensions;

namespace CoCheckApp
{
    public static class LocalizationProvider
    {
        public static T GetLocalizedValue<T>(string key)
        {
            return LocExtension.GetLocalizedValue<T>(Assembly.GetCallingAssembly().GetName().Name + ":Resources:" + key);
        }
    }
}
