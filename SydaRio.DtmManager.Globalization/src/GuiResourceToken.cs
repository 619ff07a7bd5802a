/*
 * Wraps a resource token with a display string meant for data binding. The translator constructor
 * looks the text up once. After RegisterCurrentCultureChanged, each culture change on the
 * translator looks it up again and raises PropertyChanged for TranslatedValue. Constant tokens
 * keep their literal text and have no translator, so registering does nothing for them. Dispose
 * detaches the culture handler, which otherwise keeps this token referenced by the translator's
 * event.
 */
using System;
using System.ComponentModel;

namespace SydaRio.DtmManager.Globalization
{
    public class GuiResourceToken : ResourceToken, INotifyPropertyChanged, IDisposable 
    {
        private bool _disposing;
        private string _translatedValue;
        private readonly IResourceTranslator _translator;
        /// <summary>
        /// Guards against subscribing the same handler twice, which would make each culture change
        /// translate twice.
        /// </summary>
        private bool _registered = false;


        /// <summary>
        /// The translator is dereferenced before the body runs, and its ResourceModule becomes this
        /// token's module.
        /// </summary>
        public GuiResourceToken(IResourceTranslator translator, string token)
            : base(translator.ResourceModule, token)
        {
            this._translator = translator;
            TranslatedValue = _translator.TranslateString(token);
        }


        public GuiResourceToken(string constantValue)
            : base(constantValue)
        {
            TranslatedValue = constantValue;
        }



        public event PropertyChangedEventHandler PropertyChanged;

        protected void InvokePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string TranslatedValue
        {
            get { return _translatedValue; }
            // Raises PropertyChanged on every assignment, even when the text is unchanged, so
            // bound views refresh after each culture change.
            private set
            {
                _translatedValue = value;
                InvokePropertyChanged("TranslatedValue");
            }
        }


        private void HandleCultureChanged(object sender, EventArgs args)
        {
            TranslatedValue = _translator.TranslateString(Token);
        }

        public void Dispose()
        {
            this.Dispose(this._disposing);
        }


        public void RegisterCurrentCultureChanged()
        {
            if (!_registered && _translator != null)
            {
                this._translator.CurrentCultureChanged += HandleCultureChanged;
                _registered = true;
            }
        }

        public void UnRegisterCurrentCultureChanged()
        {
            if (!_registered) return;
            if (_translator != null)
            {
                this._translator.CurrentCultureChanged -= HandleCultureChanged;
                _registered = false;
            }
        }

        /// <summary>
        /// Returns early when the flag is true; otherwise it detaches from the translator's culture
        /// event.
        /// </summary>
        protected virtual void Dispose(bool disposed)
        {
            if (disposed)
                return;

            UnRegisterCurrentCultureChanged();
        }
    }
}
