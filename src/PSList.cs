/*
 * Holds one row of the process list: names, memory use, run path and process id, plus a selection
 * flag. Only IsSelected raises PropertyChanged, so bound views do not see later changes to the
 * other properties.
 */
namespace TaltaLin
{
    using System.ComponentModel;
    public class PSList : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string psName { get; set; }
        public string psName2 { get; set; }
        public string ramUsage { get; set; }
        public string runPath { get; set; }
        public int id { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                // The notice is sent even when the new value equals the old one.
                this._isSelected = value;
                if (this.PropertyChanged != null)
                {
                    // ToggleButton_Click sets this on every instance of a program, and their
                    // ToggleButtons follow through this notice.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }
    }
}
