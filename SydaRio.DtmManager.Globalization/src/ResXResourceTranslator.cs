/*
 * Looks up localized strings from a ResourceManager built over the given type, using either the
 * stored current culture or a culture passed per call. Changing CurrentCulture to a different
 * value raises CurrentCultureChanged, which GUI tokens use to re-translate. Missing keys come back
 * as the token wrapped in parentheses.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace SydaRio.DtmManager.Globalization
{
    public class ResXResourceTranslator : IResourceTranslator
    {
        private readonly ResourceManager _resourceManager;
        private CultureInfo _currentCulture;


        public ResXResourceTranslator(string resourceModule, Type resourceSource, CultureInfo culture)
        {
            _resourceManager = new ResourceManager(resourceSource);
            CurrentCulture = culture;
            ResourceModule = resourceModule;
        }

        /// <summary>
        /// Takes the calling thread's UI culture once at construction; later changes to that thread
        /// culture are not followed.
        /// </summary>
        public ResXResourceTranslator(string resourceModule, Type resourceSource)
            : this(resourceModule, resourceSource, Thread.CurrentThread.CurrentUICulture)
        {
        }


        public event EventHandler CurrentCultureChanged;

        public string ResourceModule
        {
            get;
            private set;
        }

        public CultureInfo CurrentCulture
        {
            get { return _currentCulture; }
            set
            {
                // The null check makes the first assignment always raise the event; after that,
                // setting an equal culture does nothing.
                if (_currentCulture == null || !_currentCulture.Equals(value))
                {
                    _currentCulture = value;
                    RaiseCurrentCultureChanged();
                }
            }
        }


        public string TranslateString(string token)
        {
            string value = _resourceManager.GetString(token, CurrentCulture);

            // A missing key yields a visible placeholder instead of null, e.g. token "Save" with
            // no entry gives "(Save)".
            if (value == null)
            {
                value = "(" + (token ?? string.Empty) + ")";
            }

            return value;
        }

        public string TranslateString(string token, CultureInfo culture)
        {
            string value = _resourceManager.GetString(token, culture);

            if (value == null)
            {
                value = "(" + (token ?? string.Empty) + ")";
            }

            return value;
        }

        private void RaiseCurrentCultureChanged()
        {
            EventHandler handler = CurrentCultureChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
