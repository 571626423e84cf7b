using System;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace Localization.Helpers
{
    /// <summary>
    /// Helper class to determine current language and load correct localization resources.
    /// </summary>
    public static class CurrentLanguage
    {
        private static string _localizationLibraryPath = "pack://application:,,,/ImageResources.{0};component/Images.xaml"; //This needs to match project name of ImagesResource.DLL with added .xx where xx is the two lowercase letters acronym for a supported language.
        private static readonly string assemblyPath = "{0}\\{1}\\ImageResources.{1}.dll"; //The path where it can be found, in this case as a subfolder of the executing assembly.
        private static string _lang = "en"; //Default = en, change this in order to use another locale for any of the resource files.
        private static string _keyName = "Language";

        /// <summary>
        /// Returns the code of the selected language.
        /// </summary>
        public static string Code
        {
            get { return _lang; }
        }

        /// <summary>
        /// Sets the language and loads the matching localized images.
        /// </summary>
        public static void SetLanguage()
        {
            MergeLocalizedImages();
        }

        /// <summary>
        /// Loads localized images. If any error occures - loads default images.
        /// </summary>
        private static void MergeLocalizedImages()
        {
            // The pack URI names the image assembly by language code, for example "en" gives
            // ImageResources.en;component/Images.xaml.
            string source = string.Format(_localizationLibraryPath, _lang);
            // Any of the caught failures leaves the merged dictionaries untouched, so whatever
            // images were already in application resources stay in use.
            try
            {
                //Load assembly with localized images to check whether it is present. If not - FileLoadException occures.
                Assembly.LoadFrom(string.Format(assemblyPath, AppDomain.CurrentDomain.BaseDirectory, _lang));
                // The dictionary is only built after the assembly loaded, so a missing pack
                // surfaces as a file exception here rather than a later resource lookup failure.
                var resource = new ResourceDictionary { Source = new Uri(source) };
                // Merged last, so its keys take precedence over same-named keys in earlier merged
                // dictionaries.
                Application.Current.Resources.MergedDictionaries.Add(resource);
            }
            catch (FileLoadException)
            {
                Trace.TraceWarning(string.Format("Could't load assembly. Location:{0}", assemblyPath));
            }
            catch (UriFormatException)
            {
                Trace.TraceWarning(string.Format("Invalid URI. Current URI is {0}. Using en-EN as default.", source));
            }
            catch (FileNotFoundException)
            {
                Trace.TraceWarning(string.Format("Could not find library with images for selected location. Selected locataion is {0}. Using en-EN as default", source));
            }
        }
    }
}
