/*
 * Polls the color and bg settings through MyHelper.GetColorSetting every half second, and raises
 * ColChanged or BGChanged when a reading differs from the last one kept. SetColorValue seeds the
 * kept values, DoWork runs the loop on its own thread, and RequestStop ends it.
 */
using System;
using System.Threading;

namespace TaltaLin.HelpFunc
{
    class MonitorReg
    {
        // Volatile, so that DoWork on its own thread sees the stop request at once.
        private volatile bool _shouldStop;
        private string _color;
        private string _bg;

        public event EventHandler ColChanged;
        public event EventHandler BGChanged;

        /// <summary>
        /// Call before DoWork starts; fields left null make the first pass count any non-null
        /// reading as a change.
        /// </summary>
        public void SetColorValue(string color, string bg)
        {
            _color = color;
            _bg = bg;
        }

        public void DoWork()
        {
            while (!_shouldStop)
            {
                string value = MyHelper.GetColorSetting("color");
                if (value != _color)
                {
                    _color = value;
                    OnChanged(ColChanged);
                }
                value = MyHelper.GetColorSetting("bg");
                if (value != _bg)
                {
                    _bg = value;
                    OnChanged(BGChanged);
                }
                // The stop flag is tested only between rounds, so DoWork can return up to about
                // 500 ms after RequestStop.
                Thread.Sleep(500);
            }
        }

        public void RequestStop()
        {
            _shouldStop = true;
        }

        private void OnChanged(EventHandler handler)
        {
            if (handler != null)
            {
                // Handlers run on the thread running DoWork, not on the UI thread.
                handler(this, EventArgs.Empty);
            }
        }
    }
}
