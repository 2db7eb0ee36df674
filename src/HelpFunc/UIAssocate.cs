/*
 * Holds a theme name and a background colour as strings, and raises PropertyChanged whenever
 * either setter runs, so any data bindings to these properties refresh.
 */
namespace TaltaLin.HelpFunc
{
    using System.Windows;
    using System.ComponentModel;
    public class UIAssocate:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _themeName;
        public string themeName
        {
            get
            {
                return this._themeName;
            }
            set
            {
                // Every assignment raises the event, even when the new value equals the old one.
                this._themeName = value;
                if (this.PropertyChanged!=null)
                {
                    // The argument must match the property name exactly, because listeners look
                    // the property up by this string.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("themeName"));
                }
            }
        }

        private string _bkColor;

        public string backgColor
        {
            get
            {
                return this._bkColor;
            }
            set
            {
                this._bkColor = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("backgColor"));
                }
            }
        }
    }
}
