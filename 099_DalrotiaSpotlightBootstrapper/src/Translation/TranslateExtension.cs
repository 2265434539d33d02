/*
 * XAML markup extension that replaces {Translate key} with the translated string. All instances
 * share one translation manager, created lazily with double-checked locking. At runtime the
 * manager is resolved from the application's DI container; in the designer it is a
 * TranslationManager built from a fixed "de" culture and the provider from LanguageProvider.
 * ProvideValue returns a plain string when the XAML is loaded, so the text does not update
 * afterwards.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Translation
{
    public class TranslateExtension : MarkupExtension
    {
        private static readonly object LockObj = new object();
        private static ITranslationManager _translationManager;

        private static ITranslationManager TranslationManager
        {
            get
            {
                // Once the manager exists, reads skip the lock.
                if (_translationManager != null)
                {
                    return _translationManager;
                }

                lock (TranslateExtension.LockObj)
                {
                    // Checks again inside the lock so that only the first thread to arrive creates
                    // the manager.
                    return _translationManager ?? (_translationManager = CreateTranslationManager());
                }
            }
        }

        public TranslateExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return TranslationManager.Translate(Key);
        }

        private static ITranslationManager CreateTranslationManager()
        {
            // A throwaway DependencyObject is created only to query the design-mode flag.
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                // ReturnDefault gives null when nothing is registered; the field then stays null,
                // so every later access tries to resolve again.
                return DiContainer.Container.Resolve<ITranslationManager>(IfUnresolved.ReturnDefault);
            }

            var translationManager = new TranslationManager(new DesignTimeLanguageProvider(), LanguageProvider.GetTranslationProvider());
            return translationManager;
        }

        private class DesignTimeLanguageProvider : ICurrentCultureProvider
        {
            private static System.Globalization.CultureInfo DefaultCulture { get; } = new System.Globalization.CultureInfo("de"); // just so that the design robot has a language to display

            public System.Globalization.CultureInfo GetCultureInfo()
            {
                return DefaultCulture;
            }

            public System.Globalization.CultureInfo GetLocalMachineLanguageCulture()
            {
                return DefaultCulture;
            }

            public System.Globalization.CultureInfo GetLastLoggedOnUserCulture()
            {
                return DefaultCulture;
            }

            /// <summary>
            /// Evaluates to "de", the lower-cased name of the fixed culture.
            /// </summary>
            public string FourLetterLanguage { get; } = DefaultCulture.Name.ToLowerInvariant();
        }
    }
}
