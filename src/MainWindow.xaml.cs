/*
 * Lists the programs running in the user's session, lets the user pick some of them, and toggles
 * between a boosted and a normal state. Boost kills the picked programs, stops the services named
 * in ps.xml, tries to empty every process's working set and switches the power plan; Restore
 * relaunches the killed executables, restarts the stopped services and returns to the power plan
 * read at load. The bound list _pslist is filled by a background scan in Window_Loaded and kept
 * current by WMI process start and stop watchers, with every change marshalled through the
 * Dispatcher. Both directions go through GoBtn_Click, from the buttons or the global hotkeys, and
 * each pass runs as a continuation of boostTask. Window_Closing undoes an active boost, then stops
 * the watchers, the power plan and the worker thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Windows.Input;
using System.Runtime.InteropServices;
using TaltaLin.HelpFunc;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Threading.Tasks;
using System.Management;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ServiceProcess;
using System.Windows.Interop;
using TaltaLin.Properties;
using Microsoft.Win32;

namespace TaltaLin
{	
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow 
	{
        /// <summary>
        /// True from the click that starts a boost until the click that starts the restore; the
        /// hotkey handlers and the final balloon text read it.
        /// </summary>
        private bool BoostState;
        /// <summary>
        /// WMI watchers created in the constructor and stopped and disposed in Window_Closing.
        /// </summary>
        private WqlEventChange wqlPStart;
        private WqlEventChange wqlPStop;
        // Without ps.xml the hotkeys stay unset (Key.None) until the user types them.
        private GKeyEventArgs Boostkey = new GKeyEventArgs(Key.None, false, false, false);
        private GKeyEventArgs Restorekey = new GKeyEventArgs(Key.None, false, false, false);
        /// <summary>
        /// Runs mr.DoWork; Window_Closing calls mr.RequestStop and then joins it.
        /// </summary>
        private Thread workThread;
        // Each Boost or Restore pass runs after the one before it, never beside it.
        private Task boostTask = Task.FromResult(0);
        /// <summary>
        /// Kept so WndProc stays hooked into the window's message loop.
        /// </summary>
        private HwndSource hsource;

		/// <summary>
		/// Holds the theme name and background color, exposed to bindings through UIRes.
		/// </summary>
		private UIAssocate _UIRES=new UIAssocate();

        /// <summary>
        /// Asks Windows to drop as many pages as it can from the given process's working set;
        /// ClearRAM calls it for every process.
        /// </summary>
        [DllImport("psapi.dll", EntryPoint = "EmptyWorkingSet")]
        private static extern int EmptyWorkingSet(IntPtr hwProc);

		private System.Windows.Forms.NotifyIcon NotifyIcon = new System.Windows.Forms.NotifyIcon();
		/// <summary>
		/// Full path of ps.xml beside the executable, set in the constructor; hotkeys and the
		/// service list are read from it and hotkeys saved to it.
		/// </summary>
		private string m_path = string.Empty;		
		/// <summary>
		/// Power scheme active at load, either the value read from the registry or the
		/// SCHEME_BALANCED alias; Restore and closing switch back to it.
		/// </summary>
		private string m_powerSetting = string.Empty;
		/// <summary>
		/// The show attribute of GAME/Version in ps.xml, used as the tray icon tooltip.
		/// </summary>
		private string m_showVer = "";

        /// <summary>
        /// Service names from the SVR section of ps.xml, the candidates a boost stops.
        /// </summary>
        private List<string> svrlist = new List<string>();
        /// <summary>
        /// Names of the services the last boost found running and stopped, so Restore starts only
        /// those.
        /// </summary>
        private List<string> svrrecord = new List<string>();
        /// <summary>
        /// Entries selected at the moment of the last boost, kept for Restore to relaunch by
        /// runPath.
        /// </summary>
        private List<PSList> psrecord = new List<PSList>();
        private KeyHook kh = new KeyHook();
        private MonitorReg mr = new MonitorReg();

		/// <summary>
		/// Bound view of _pslist; it is only changed on the dispatcher thread.
		/// </summary>
		public ObservableCollection<PSList> PSList 
		{
			get{ return _pslist; }
		}


		public UIAssocate UIRes
		{
			get { return _UIRES; }
		}

		/// <summary>
		/// Watchers and the worker thread start here, before the window loads, so process events
		/// can arrive while the initial scan is still running.
		/// </summary>
		public MainWindow()
		{
            InitializeComponent();

		    m_path = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "ps.xml");   

			_UIRES.themeName = MyHelper.GetColorSetting("color");
            _UIRES.backgColor = MyHelper.GetColorSetting("bg");
            // A Type setting of "1" swaps the main logo; OnLoad makes the image read fully at
            // EndInit, so the resource stream is not held afterwards.
            if (MyHelper.GetColorSetting("Type").Equals("1"))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri("pack://application:,,,/Image/seltevia.png");
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                MainLogo.Source = image;
            }

            // Each started or stopped process raises an event on a WMI thread; the handlers below
            // add it to or remove it from the list.
            wqlPStart = new WqlEventChange("SELECT * FROM Win32_ProcessStartTrace");
            wqlPStart.RegChanged += wqlPStart_RegChanged;
            wqlPStart.Start();

            wqlPStop = new WqlEventChange("SELECT * FROM Win32_ProcessStopTrace");
            wqlPStop.RegChanged += wqlPStop_RegChanged;
            wqlPStop.Start();

            // The current color and background are handed over before the worker starts, and the
            // two events refresh them in _UIRES and in Settings.
            mr.SetColorValue(_UIRES.themeName,_UIRES.backgColor);
            mr.BGChanged += mr_BGChanged;
		    mr.ColChanged += mr_ColChanged;
            workThread = new Thread(mr.DoWork);
            workThread.Start();
        }

	    /// <summary>
	    /// Rereads the color setting and stores it both in _UIRES and in the Color user setting.
	    /// </summary>
	    void mr_ColChanged(object sender, EventArgs e)
	    {
            _UIRES.themeName = MyHelper.GetColorSetting("color");
            Settings.Default["Color"] = _UIRES.themeName;
	    }

        /// <summary>
        /// Rereads the background setting and stores it both in _UIRES and in the BG user setting.
        /// </summary>
        void mr_BGChanged(object sender, EventArgs e)
        {
            _UIRES.backgColor = MyHelper.GetColorSetting("bg");            
            Settings.Default["BG"] = _UIRES.backgColor; 
        }




        /// <summary>
        /// Helper processes with these two names are ignored both here and at start, so they never
        /// enter or leave the list.
        /// </summary>
        void wqlPStop_RegChanged(object sender, EventArrivedEventArgs e)
        {
            string processname = e.NewEvent.Properties["ProcessName"].Value.ToString();
            if (processname.Equals("git-show.exe", StringComparison.OrdinalIgnoreCase)
                || processname.Equals("conhost.exe", StringComparison.OrdinalIgnoreCase)
                )
                return;
            // The first entry with the stopped process's id is removed; an id that was never
            // listed leaves the list unchanged.
            int pid = Convert.ToInt32(e.NewEvent.Properties["ProcessID"].Value);

            PSList plstatus = null;
            // This handler runs on a WMI event thread. The search and the removal are marshalled
            // because the collection is bound to the UI, which also clears and refills it.
            Dispatcher.Invoke(() =>
            {
                foreach(var ps in _pslist)
                {
                    if (ps.id == pid)
                    {
                        plstatus = ps;
                        break;
                    }
                }
            });

            if (plstatus != null)
            {
                Dispatcher.Invoke(() => _pslist.Remove(plstatus));
            }
        }

        /// <summary>
        /// Adds a newly started process to the list, skipping the two helper names and this
        /// program's own executable.
        /// </summary>
        void wqlPStart_RegChanged(object sender, EventArrivedEventArgs e)
        {
            Process process = null;
            string processname = e.NewEvent.Properties["ProcessName"].Value.ToString();
            if (processname.Equals("git-show.exe", StringComparison.OrdinalIgnoreCase) ||
                processname.Equals("conhost.exe", StringComparison.OrdinalIgnoreCase)
                )
                return;

            if (processname.Equals("taltalin.exe", StringComparison.OrdinalIgnoreCase))
                return;

            int pid = Convert.ToInt32(e.NewEvent.Properties["ProcessID"].Value);

            // The process may already have exited when the event arrives; GetProcessById then
            // throws and the event is dropped.
            try
            {
                process = Process.GetProcessById(pid);
            }
            catch
            {
                return;
            }

            PSList psl = new PSList();
            try
            {
                // As in the scan at load, only processes in this user's session are listed.
                if (process.SessionId != Process.GetCurrentProcess().SessionId)
                    return;
                // MainModule and WorkingSet64 can throw for processes this user cannot open; the
                // outer catch then drops the entry quietly.
                psl.psName2 = process.MainModule.FileVersionInfo.FileDescription;
                // Working set in MB with at most one decimal: 157286400 bytes is 150 MB and shows
                // as "150 MB"; 1572864 bytes shows as "1.5 MB".
                psl.ramUsage = (process.WorkingSet64 / 1024f / 1024f).ToString("##0.#") + " MB";
                psl.runPath = ProcessExecutablePath(process);
                psl.id = process.Id;
                // An empty runPath means neither MainModule nor WMI gave a path, and such a
                // process is not listed, since Restore could not relaunch it.
                if (psl.runPath != string.Empty)
                {
                    psl.psName = System.IO.Path.GetFileName(psl.runPath);
                    Dispatcher.Invoke(() =>
                    {
                        _pslist.Add(psl);

                        // The new entry is added and the whole list rebuilt sorted by psName, so
                        // it stays in alphabetical order as programs start.
                        List<PSList> sortedlist = new List<PSList>(_pslist);
                        sortedlist.Sort(
                            (x, y) => { return x.psName.CompareTo(y.psName); }
                       );

                        _pslist.Clear();
                        foreach (var item in sortedlist)
                        {
                            _pslist.Add(item);
                        }
                    }
                  );
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same update as mr_BGChanged: reread the background and store it in Settings.
        /// </summary>
        private void wqlforbg_RegChanged(object sender, EventArgs e)
        {
            _UIRES.backgColor = MyHelper.GetColorSetting("bg");
            Settings.Default["BG"] = _UIRES.backgColor;
        }
        /// <summary>
        /// Same update as mr_ColChanged: reread the theme color and store it in Settings.
        /// </summary>
        private void wql_RegChanged(object sender, EventArgs e)
        {
            _UIRES.themeName = MyHelper.GetColorSetting("color");
            Settings.Default["Color"] = _UIRES.themeName;
        }
        
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            _pslist.Clear();
            svrlist.Clear();
            // The scan animation's tick color follows the theme; any unknown name falls back to
            // the Blue color.
            switch (_UIRES.themeName)
            {
                case "Blue":
                    ScanAmi.TickColor = Color.FromArgb(255, 0, 110, 255);
                    break;
                case "Green":
                    ScanAmi.TickColor = Color.FromArgb(255, 0, 200, 0);
                    break;
                case "Red":
                    ScanAmi.TickColor = Color.FromArgb(255, 255, 0, 0);
                    break;
                case "Orange":
                    ScanAmi.TickColor = Color.FromArgb(255, 255, 100, 0);
                    break;
                default:
                    ScanAmi.TickColor = Color.FromArgb(255, 0, 110, 255);
                    break;
            }

            // The scan runs on a task so the window stays responsive; each entry is added through
            // Dispatcher.Invoke, so the list fills while the animation plays.
            var task = new Task(() =>
             {                
                Process[] myProcessArray;
                myProcessArray = Process.GetProcesses();
                // Only processes in the current session are listed, ordered by ProcessName;
                // entries that throw while being read are skipped by the catch.
                var sortedlist = myProcessArray.Where(x => x.SessionId == Process.GetCurrentProcess().SessionId).OrderBy(x => x.ProcessName).ToList();

                foreach (Process process in sortedlist)
                {
                    PSList psl = new PSList();
                    try
                    {
                        psl.psName2 = process.MainModule.FileVersionInfo.FileDescription;
                        // This program's own process is excluded by its file description, so a
                        // boost can never kill it.
                        if (psl.psName2.Equals("TaltaLin", StringComparison.OrdinalIgnoreCase))
                            continue;
                        
                        psl.ramUsage = (process.WorkingSet64 / 1024f / 1024f).ToString("##0.#") + " MB";
                        psl.runPath = ProcessExecutablePath(process);
                        psl.id = process.Id;

                        if (psl.runPath != string.Empty)
                        {
                            psl.psName = System.IO.Path.GetFileName(psl.runPath);
                            if (string.Compare(psl.psName, "taltalin", true) == 0 )
                                continue;
                            
                            Dispatcher.Invoke(()=> { _pslist.Add(psl); });
                        }
                    }
                    catch
                    {
                    }
                }             
                // The Go button appears only after the scan ends, so a boost cannot start from a
                // half-filled list.
                this.Dispatcher.Invoke(() => {
                    ScanAmi.Visibility = System.Windows.Visibility.Hidden;
                    GoBtn.Visibility = System.Windows.Visibility.Visible;
                });
            });            
            task.Start();

			combtn.ClickEvent +=combtn_ClickEvent;
            // The active plan is captured before any boost switches it; an empty result falls back
            // to the SCHEME_BALANCED alias.
            m_powerSetting = GetPowerScheme();
            if (m_powerSetting == string.Empty)
            {
                m_powerSetting = "SCHEME_BALANCED";
            }
            kh.BoostKeyPress += kh_BoostKeyPress;
            kh.RestoreKeyPress += kh_RestoreKeyPress;

            // Hotkeys are loaded before StartHook, so kh already has both keys when the hook
            // begins.
            loadxmldata();

            Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/image/ui.ico")).Stream;
            NotifyIcon.Icon = new System.Drawing.Icon(iconStream);
            
            NotifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(NotifyIcon_MouseClick);
			NotifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(NotifyIcon_MouseDoubleClick);
            // The tray icon is created hidden; combtn_ClickEvent shows it when the window is sent
            // to the tray.
            NotifyIcon.Text = m_showVer;
            NotifyIcon.Visible = false;

            kh.StartHook();
            // The window handle exists by Loaded, so the hook can be attached here; WndProc then
            // receives messages sent to this window.
            hsource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (hsource != null)
                hsource.AddHook(WndProc);
		}

        /// <summary>
        /// A double click on the tray icon brings the window back and hides the icon, the same as
        /// the MSHOW menu item.
        /// </summary>
        void NotifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Visibility = Visibility.Visible;
            NotifyIcon.Visible = false;
        }


        /// <summary>
        /// On App.WM_SHOWTALTALIN a window hidden in the tray is shown again, and a minimized one
        /// is restored to normal; any other message passes through.
        /// </summary>
        private IntPtr WndProc(
         IntPtr hwnd,
         int msg,
         IntPtr wParam,
         IntPtr lParam,
         ref Boolean handled)
        {
            switch (msg)
            {
                case App.WM_SHOWTALTALIN:
                    if (NotifyIcon.Visible)
                    {
                        this.Visibility = Visibility.Visible; 
                        NotifyIcon.Visible = false;
                    } 
                    else if (this.WindowState == WindowState.Minimized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                       
                         break;
                    default: break;
            }

            // handled is left false, so other hooks and WPF still process every message.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Backing store for PSList; it is only changed on the dispatcher thread.
        /// </summary>
        private ObservableCollection<PSList> _pslist = new ObservableCollection<PSList>();


        /// <summary>
        /// Only kh.RestoreKey, the bare key, is handed to kh, so the full combination including
        /// modifiers is compared here; it acts only while boosted.
        /// </summary>
        private void kh_RestoreKeyPress(object sender, GKeyEventArgs e)
        {
            if (!BoostState)
                return;
            if (Restorekey.key == e.key && Restorekey.alt == e.alt &&
                Restorekey.ctrl == e.ctrl && Restorekey.shift == e.shift)
            {
                GoBtn_Click(null, null);
            }            
        }

        /// <summary>
        /// Starts a boost when the full Boostkey combination matches; it is ignored while already
        /// boosted, so repeated presses do not toggle back.
        /// </summary>
        private void kh_BoostKeyPress(object sender, GKeyEventArgs e)
        {	      
            if (BoostState)
                return;
            if (Boostkey.key == e.key && Boostkey.alt == e.alt &&
                Boostkey.ctrl == e.ctrl && Boostkey.shift == e.shift)
            {
                GoBtn_Click(null, null);
            }
        }



        // Left Button click select all
        private void MyPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBox item = sender as TextBox;
            if (!string.IsNullOrEmpty(item.Text))
            {
                item.SelectionStart = 0;
                item.SelectionLength = item.Text.Length;
            }
        }

        /// <summary>
        /// Two combinations are equal only when the key and all three modifier flags match.
        /// </summary>
        private bool KeyCheck(GKeyEventArgs src,GKeyEventArgs des)
        {
            if (src.key != des.key)
                return false;
            if (src.alt!=des.alt)
            {
                return false;
            }
            if (src.ctrl != des.ctrl)
            {
                return false;
            }
            if (src.shift != des.shift)
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Captures a hotkey typed into GHK (boost) or RHK (restore), rejects one equal to the
		/// other hotkey, and saves it to ps.xml.
		/// </summary>
		private void MyPreviewKeyDown(object sender, KeyEventArgs e)
		{
            TextBox item = sender as TextBox;
            
            // Repeats of a held key are ignored, and Handled stops the key from also being typed
            // into the box as text.
            if (e.IsRepeat)
                return;
            e.Handled = true;

            Key key;

            // With Alt held, WPF reports Key.System and the real key is in SystemKey; keys taken
            // by an input method come in ImeProcessedKey.
            if (e.Key == Key.System) { key = e.SystemKey; }
            else if (e.Key == Key.ImeProcessed) { key = e.ImeProcessedKey; }
            else { key = e.Key; }

            // A lone modifier press is not a hotkey, so the box waits for the key pressed with it.
            if (key == Key.LeftShift || key == Key.RightShift
             || key == Key.LeftCtrl || key == Key.RightCtrl
             || key == Key.LeftAlt || key == Key.RightAlt
             || key == Key.LWin || key == Key.RWin)
                return;

            StringBuilder sb=new StringBuilder();
            GKeyEventArgs ge = new GKeyEventArgs(key, false, false, false);

            // Text is built in the order Ctrl, Shift, Alt: Ctrl+Shift+F5 gives "Ctrl+Shift+F5".
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                sb.Append("Ctrl+");
                ge.ctrl = true;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                sb.Append("Shift+");
                ge.shift = true;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                sb.Append("Alt+");
                ge.alt = true;
            }

            if (item.Name.Equals("GHK"))
            {

                if (KeyCheck(Restorekey,ge))
                {
                    System.Windows.MessageBox.Show("Is same as Normal Key!!!",
                       "ERROR",
                       MessageBoxButton.OK,
                       MessageBoxImage.Hand);
                    return;                    
                }
                // Typing the combination already set does nothing more, so the file is not
                // rewritten.
                if (KeyCheck(Boostkey, ge))
                    return;
                Boostkey = ge;
                sb.Append(key.ToString());
                kh.BoostKey = key;
                GHK.Text = sb.ToString();

                // The hotkey is saved only when ps.xml exists and has a BOOST element; scan holds
                // the virtual-key code (F5 becomes 116) and each modifier is stored as "1" or "0".
                if (File.Exists(m_path))
                {
                    XmlDocument XDoc = new XmlDocument();
                    XDoc.XmlResolver = null;
                    XDoc.Load(m_path);
                    XmlNode xmlnode = XDoc.SelectSingleNode("descendant::BOOST");
                    if (xmlnode == null) return;
                    int virtualKey = KeyInterop.VirtualKeyFromKey(Boostkey.key);
                    var xe = (XmlElement)xmlnode;
                    xe.SetAttribute("scan", virtualKey.ToString());
                    if(Boostkey.alt)
                        xe.SetAttribute("alt","1");
                    else
                        xe.SetAttribute("alt", "0");
                    if (Boostkey.ctrl)
                        xe.SetAttribute("ctrl", "1");
                    else
                        xe.SetAttribute("ctrl", "0");
                    if (Boostkey.shift)
                        xe.SetAttribute("shift", "1");
                    else
                        xe.SetAttribute("shift", "0");
                    XDoc.Save(m_path);
                }
            }
            else if (item.Name.Equals("RHK"))
            {
                // Mirror of the GHK branch for the restore hotkey, rejecting a combination equal
                // to Boostkey.
                if (KeyCheck(Boostkey, ge))
                {                   
                    System.Windows.MessageBox.Show("Is same as GAME Key!!!",
                       "ERROR",
                       MessageBoxButton.OK,
                       MessageBoxImage.Hand);
                    return;
                }
                if (KeyCheck(Restorekey, ge))
                    return;
                Restorekey = ge;
                sb.Append(key.ToString());
                kh.RestoreKey = key;
                RHK.Text = sb.ToString();
                if (File.Exists(m_path))
                {
                    XmlDocument XDoc = new XmlDocument();
                    XDoc.XmlResolver = null;
                    XDoc.Load(m_path);
                    XmlNode xmlnode = XDoc.SelectSingleNode("descendant::RESTORE");
                    if (xmlnode == null) return;
                    int virtualKey = KeyInterop.VirtualKeyFromKey(Restorekey.key);
                    var xe = (XmlElement)xmlnode;
                    xe.SetAttribute("scan", virtualKey.ToString());
                    if (Restorekey.alt)
                        xe.SetAttribute("alt", "1");
                    else
                        xe.SetAttribute("alt", "0");
                    if (Restorekey.ctrl)
                        xe.SetAttribute("ctrl", "1");
                    else
                        xe.SetAttribute("ctrl", "0");
                    if (Restorekey.shift)
                        xe.SetAttribute("shift", "1");
                    else
                        xe.SetAttribute("shift", "0");
                    XDoc.Save(m_path);
                }
                item.Text = sb.ToString();
                item.SelectAll();
            } 
		}

		/// <summary>
		/// A right click opens the MyTrayMenu context menu; left clicks do nothing here.
		/// </summary>
		protected void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button.Equals(System.Windows.Forms.MouseButtons.Right))
			{
				var menu = (ContextMenu)this.FindResource("MyTrayMenu");
				if (menu != null) menu.IsOpen=true;
			}
		}

		/// <summary>
		/// MEXIT hides the tray icon and closes the window, which runs Window_Closing; MSHOW brings
		/// the window back from the tray.
		/// </summary>
		private void MENU_Click(object sender, RoutedEventArgs e)
		{
			MenuItem item = sender as MenuItem;
				if(item.Name.Equals("MEXIT"))
				{
					NotifyIcon.Visible = false; 

					this.Close();
				}					
				else if(item.Name.Equals("MSHOW"))
				{
                    Visibility = Visibility.Visible;
					NotifyIcon.Visible = false;
					return;
					
				}
		}

		/// <summary>
		/// Sends the window to the tray: the window is hidden and the tray icon shown.
		/// </summary>
		private void combtn_ClickEvent(object sender, EventArgs e)
		{
            Visibility = Visibility.Hidden;
            NotifyIcon.Visible=true;            
		}

        /// <summary>
        /// Returns the executable path, or "" when none can be found; callers skip processes with
        /// an empty path.
        /// </summary>
        private static string ProcessExecutablePath(Process process)
        {
            try
            {
                return process.MainModule.FileName;
            }
            catch
            {
                // When MainModule cannot be read, every process is queried through WMI and the row
                // with the same ProcessID supplies the path; rows with a null path are passed
                // over.
                string query = "SELECT ExecutablePath, ProcessID FROM Win32_Process";
                var searcher = new ManagementObjectSearcher(query);

                foreach (ManagementObject item in searcher.Get())
                {
                    object id = item["ProcessID"];
                    object path = item["ExecutablePath"];

                    if (path != null)
                    {
                        if (id.ToString() == process.Id.ToString())
                        {
                            return path.ToString();
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Reads the ActivePowerScheme value under HKLM; a missing key or a value that cannot be
        /// read as a string gives an empty string.
        /// </summary>
        private string GetPowerScheme()
        {
            RegistryKey sk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            using (RegistryKey subkey = sk.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Power\User\PowerSchemes"))
            {
                if (subkey == null)
                {
                    return string.Empty;
                }
                try
                {
                    return (string)subkey.GetValue("ActivePowerScheme", 0);
                }
                catch
                {

                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs powercfg /s and waits for it to finish: type 1 selects the SCHEME_MIN alias, any
        /// other value the scheme saved at load. It returns true in every case that does not throw.
        /// </summary>
        private bool SetPowerScheme(int type)
        {
            var p = new Process();
            p.StartInfo.FileName = @"powercfg";
            if (type == 1)
            {
                p.StartInfo.Arguments = @"/s SCHEME_MIN";
            }
            else
            {
                p.StartInfo.Arguments = @"/s " + m_powerSetting;
            }
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.Start();
            p.WaitForExit();
            return true;
        }

        /// <summary>
        /// Shows an error when any listed entry has id 0.
        /// </summary>
        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            bool exist = false;
            foreach (var item in _pslist)
            {
                if (item.id == 0)
                {
                    exist = true;
                    break;
                }
            }

            if (exist)
            {
                System.Windows.MessageBox.Show("Id error!!!");
            }

        }

        /// <summary>
        /// Rebuilds _pslist sorted by psName, the same ordering the process start handler keeps.
        /// </summary>
        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            List<PSList> sortedlist = new List<PSList>(_pslist);
            sortedlist.Sort(
             (x, y) => { return x.psName.CompareTo(y.psName); }
            );

            _pslist.Clear();
            foreach (var item in sortedlist)
            {
                _pslist.Add(item);
            }
        }

        /// <summary>
        /// An active boost is undone first, on this thread, so the killed programs and stopped
        /// services come back before the watchers go away.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(BoostState)
                DoBoost(!BoostState);


            wqlPStop.Stop();
            wqlPStop.Dispose();

            wqlPStart.Stop();
            wqlPStart.Dispose();

            // The power plan saved at load is set again even when no boost was active.
            SetPowerScheme(0);

            // The worker is asked to stop and then joined, so closing waits for it to end.
            mr.RequestStop();
        	workThread.Join();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                this.DragMove();
        }

        /// <summary>
        /// Reads ps.xml when it exists: the version text, the SVR service names and both hotkeys,
        /// filling GHK and RHK and handing the keys to kh. Without the file nothing changes. It
        /// returns true in every case that does not throw.
        /// </summary>
        private bool loadxmldata()
        {
            if (File.Exists(m_path))
            {
                XmlNode XNode;
                XmlNodeList XNList;
                XmlElement svrelement;

                string name="";
                string value="";
                StringBuilder sb = new StringBuilder();
                
                FileStream fs = new FileStream(m_path, FileMode.Open);
                StreamReader sr = new StreamReader(fs);
                XmlDocument XDoc = new XmlDocument();
                XDoc.XmlResolver = null;
                // The file is closed as soon as it is read, also when it does not parse, so the
                // hotkey boxes can save to it later.
                try
                {
                    XDoc.Load(sr);
                }
                finally
                {
                    sr.Close();
                }
                XNode = XDoc.SelectSingleNode("GAME/Version");
                m_showVer = ((XmlElement)XNode).GetAttribute("show");
                XNode = XDoc.SelectSingleNode("GAME/SVR");
                if (XNode != null)
                {
                    XNList = XNode.ChildNodes;
                    // Each child of GAME/SVR contributes its name attribute; children with no name
                    // are skipped.
                    foreach (XmlNode xn in XNList)
                    {
                        svrelement = (XmlElement)xn;
                        name = svrelement.GetAttribute("name");
                        if (name != "")
                        {
                            svrlist.Add(name);
                        }
                    }
                }

                XNode = XDoc.SelectSingleNode("descendant::BOOST");

                // scan is a virtual-key code turned back into a WPF Key: scan="116" with ctrl="1",
                // alt="0", shift="0" gives F5 and the text "Ctrl+F5".
                value = ((XmlElement)XNode).GetAttribute("scan");
                {
                    Key tmpkey = KeyInterop.KeyFromVirtualKey(Int32.Parse(value));
                    Boostkey = new GKeyEventArgs(tmpkey, false, false, false);

                    value = ((XmlElement)XNode).GetAttribute("ctrl");
                    // Only "0" turns a modifier off; any other value, including a missing
                    // attribute (read as ""), turns it on. Text is built in the order Ctrl, Alt,
                    // Shift.
                    if (!value.Equals("0"))
                    {
                        Boostkey.ctrl = true;
                        sb.Append("Ctrl+");
                    }
                    value = ((XmlElement)XNode).GetAttribute("alt");
                    if (!value.Equals("0"))
                    {
                        Boostkey.alt = true;
                        sb.Append("Alt+");
                    }
                    value = ((XmlElement)XNode).GetAttribute("shift");
                    if (!value.Equals("0"))
                    {
                        Boostkey.shift = true;
                        sb.Append("Shift+");
                    }
                    sb.Append(tmpkey.ToString());
                    GHK.Text = sb.ToString();
                    kh.BoostKey = Boostkey.key;
                    // The builder is cleared so the restore text starts fresh.
                    sb.Clear();

                    XNode = XDoc.SelectSingleNode("descendant::RESTORE");
                    value = ((XmlElement)XNode).GetAttribute("scan");
                    tmpkey = KeyInterop.KeyFromVirtualKey(Int32.Parse(value));
                    Restorekey = new GKeyEventArgs(tmpkey, false, false, false);
                    value = ((XmlElement)XNode).GetAttribute("ctrl");
                    if (!value.Equals("0"))
                    {
                        Restorekey.ctrl = true;
                        sb.Append("Ctrl+");
                    }
                    value = ((XmlElement)XNode).GetAttribute("alt");
                    if (!value.Equals("0"))
                    {
                        Restorekey.alt = true;
                        sb.Append("Alt+");
                    }
                    value = ((XmlElement)XNode).GetAttribute("shift");
                    if (!value.Equals("0"))
                    {
                        Restorekey.shift = true;
                        sb.Append("Shift+");
                    }
                    sb.Append(tmpkey.ToString());
                    RHK.Text = sb.ToString();
                    kh.RestoreKey = Restorekey.key;
                }
            }
            return true;
        }

        /// <summary>
        /// Collects this process's own garbage, then calls EmptyWorkingSet on every process;
        /// processes whose Handle cannot be opened throw and are skipped by the catch.
        /// </summary>
        private bool ClearRAM()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Process[] processutilization = Process.GetProcesses();
            foreach (var psw in processutilization)
            {
                 try
                 {
                     EmptyWorkingSet(psw.Handle);
                 }
                 catch { }
            }
            return true;
        }

        /// <summary>
        /// Runs cmd with echo off piped into clip, which replaces the clipboard contents with that
        /// command's empty output, and waits for it.
        /// </summary>
        private bool ClearClipboard()
        {
            var p = new Process();
            p.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\cmd.exe";
            p.StartInfo.Arguments = @" /c echo off | clip";
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.Start();
            p.WaitForExit();
            return true;
        }

		/// <summary>
		/// Checking or unchecking one row selects or deselects every entry with the same psName, so
		/// all instances of an executable are boosted together.
		/// </summary>
		private void ToggleButton_Click(object sender, RoutedEventArgs e)
		{
            var item = sender as ToggleButton;
            // The button lives inside a list item template; walking up the visual tree finds the
            // ListBoxItem whose Content is the row's entry.
            var lvitem = FindAncestor<ListBoxItem>(item);
            PSList pt = (PSList)lvitem.Content;

            if (item.IsChecked == true)
            {
                // The change is queued through a task that invokes the dispatcher, so it runs
                // after this click handler returns.
                var task = new Task(delegate()
                {
                    Dispatcher.Invoke(
                    () =>
                    {
                        foreach (var item2 in _pslist)
                        {
                            if (item2.psName.Equals(pt.psName))
                            {
                                item2.IsSelected = true;
                            }
                        }                                
                    });
                });
                task.Start();
            }
            else
            {
                var task = new Task(delegate()
                {
                    Dispatcher.Invoke(
                    () =>
                    {
                        foreach (var item2 in _pslist)
                        {
                            if (item2.psName.Equals(pt.psName))
                            {
                                item2.IsSelected = false;
                            }
                        }
                    });
                });
                task.Start();
            }
		}

		private void GoBtn_Click(object sender, RoutedEventArgs e)
		{
            // The Boost and Restore buttons share this handler. The toggled BoostState alone
            // decides the direction, and it is flipped before the task captures it.
            BoostState = !BoostState;
            // The animation layout replaces the info layout until DoBoost swaps them back at the
            // end of its pass.
            InfoLayout.Visibility = Visibility.Collapsed;
            AniLayout.Visibility = Visibility.Visible;
            if (BoostState)
            {
                sshow.Visibility = Visibility.Visible;
                sstop.Visibility = Visibility.Visible;
            }
            else
            {
                sshow.Visibility = Visibility.Collapsed;
                sstop.Visibility = Visibility.Collapsed;
            }
            bool state = BoostState;
            // The continuation runs off the UI thread, which is why DoBoost reaches every control
            // through Dispatcher.Invoke.
            boostTask = boostTask.ContinueWith(t => DoBoost(state));
            // While boosted the list is disabled, so the selection that psrecord captured cannot
            // be changed until Restore.
            if (BoostState)
            {
                GoBtn.Visibility = Visibility.Collapsed;
                ReBtn.Visibility = Visibility.Visible;
                Plist.IsEnabled = false;
            }
            else
            {
                GoBtn.Visibility = Visibility.Visible;
                ReBtn.Visibility = Visibility.Hidden;
                Plist.IsEnabled = true;
            }
		}

        /// <summary>
        /// state true runs a boost, false a restore; both end by swapping the layouts back and
        /// showing a balloon when the window is in the tray.
        /// </summary>
        private void DoBoost(bool state)
        {
            float svrram= 0;
            if (state)
	        {
	            float memfree = 0;
                float tmpv = 0;
                int svrcount = 0;
                // This snapshot of the selected entries is kept after the kill, so the restore
                // pass knows which executables to relaunch. It is taken on the dispatcher, which
                // changes the list as programs start and stop.
                psrecord.Clear();
                Dispatcher.Invoke(() =>
                {
                    foreach (var item in _pslist)
                    {
                        if (item.IsSelected)
                        {
                            psrecord.Add(item);
                        }
                    }
                });

                // Each selected process is killed by id; one that has already exited or cannot be
                // killed is skipped, and 100 ms pass between kills.
                foreach (var item in psrecord)
                {
                    try
                    {
                        Process pp = Process.GetProcessById(item.id);
                        pp.Kill();
                        Thread.Sleep(100);
                    }
                    catch
                    {
                    }
                }

                svrrecord.Clear();
                for (int i = 0; i < svrlist.Count; i++)
                {
                    string kname = svrlist[i];
                    try
                    {

                        // A service's memory is measured before stopping it, because its process
                        // is gone afterwards; only services that were running are stopped, counted
                        // and recorded.
                        ServiceController scTemp = new ServiceController(kname);
                        svrram = GetSvrinfo(scTemp);
                        if (scTemp.Status == ServiceControllerStatus.Running)
                        {
                            scTemp.Stop();
                            svrrecord.Add(kname);
                            Thread.Sleep(50);
                            scTemp.Refresh();
                            memfree += svrram;
                            svrcount++;
                        }
                    }
                    catch
                    {
                    }
                    Thread.Sleep(100);
                    // Invoke is synchronous, so the lambda reads this iteration's i and counters.
                    // Progress is (i + 1) / svrlist.Count: the third of eight services gives 3 / 8
                    // * 100 = 37.5, shown as "37.5 %".
                    Dispatcher.Invoke(() =>
                        {
                            scount.Text = svrcount.ToString();
                            smemfree.Text = memfree.ToString("###.#");
                            tmpv = i + 1;
                            tmpv = tmpv / svrlist.Count * 100;
                            spercent.Text = tmpv.ToString("###.#") + " %";
                        });
                    Thread.Sleep(100);
                }
                // Working sets are emptied after the kills and stops, then the power plan is
                // switched to the SCHEME_MIN alias.
                ClearRAM();
                SetPowerScheme(1);
	        }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    scount.Text = "";
                    smemfree.Text = "";
                });

                // Paths already relaunched are kept here, so several killed instances of one
                // executable start it only once.
                List<string> srecord = new List<string>();
                foreach (var item in psrecord)
                {
                    if (CheckSamePath(srecord, item.runPath))
                        continue;
                    
                    // The pause spaces out the launches, one relaunch at a time. A program that
                    // cannot be started again is skipped, so the services and power plan are
                    // still restored.
                    try
                    {
                        Process.Start(item.runPath);
                    }
                    catch
                    {
                    }
                    Thread.Sleep(100);
                    srecord.Add(item.runPath);
                }

                // Only the services this boost stopped are started again, with the same
                // per-service progress display.
                for (int i = 0; i < svrrecord.Count; i++)
                {
                    try
                    {
                        ServiceController scTemp = new ServiceController(svrrecord[i]);
                        scTemp.Start();
                    }
                    catch
                    {
                    }
                    Thread.Sleep(100);
                    Dispatcher.Invoke(() =>
                      {
                          float tmpv = i + 1;
                          tmpv = tmpv / svrrecord.Count * 100;
                          spercent.Text = tmpv.ToString("###.#") + " %";
                      });

                }
                SetPowerScheme(0);
            }
            // The short pause lets the last progress text show before the layouts swap back; the
            // balloon text follows the current BoostState.
            Thread.Sleep(500);
            Dispatcher.Invoke(() =>
            {
                AniLayout.Visibility = Visibility.Collapsed;
                InfoLayout.Visibility = Visibility.Visible;
                if (NotifyIcon.Visible)
                {
                    if (BoostState)
                        NotifyIcon.BalloonTipText = "Optimizer operation OK!!!";
                    else
                        NotifyIcon.BalloonTipText = "Revert operation OK!!!";
                    NotifyIcon.BalloonTipTitle = "Information";
                    NotifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                    NotifyIcon.ShowBalloonTip(1000);
                }
            }
            );
        }

        /// <summary>
        /// True when path is already in record, compared ordinally and ignoring case.
        /// </summary>
        private bool CheckSamePath(List<string> record, string path)
        {
            foreach (var item in record)
            {
                if (item.Equals(path, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the MB in the working set of the process hosting the service, or 0 when WMI
        /// reports ProcessId 0 for it.
        /// </summary>
        private float GetSvrinfo(ServiceController scTemp)
        {
            // Backslashes and single quotes are escaped for the WMI object path: a service named
            // a'b becomes a\'b inside the quotes.
            string serviceName = scTemp.ServiceName.Replace("\\", "\\\\").Replace("'", "\\'");
            ManagementObject mo = new ManagementObject("Win32_service.Name='" + serviceName + "'");
            object o = mo.GetPropertyValue("ProcessId");
            int uPid;
            uPid = (int)(uint)o;
            if (uPid == 0) return 0;
            Process p = Process.GetProcessById(uPid);
            return p.WorkingSet64 / 1024f / 1024f;
        }

        /// <summary>
        /// Returns from itself when it is already a T, otherwise walks up through visual parents;
        /// null when the root is passed without a match.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject from) where T : class
        {
            if (from == null)
            {
                return null;
            }

            var candidate = from as T;
            return candidate ?? FindAncestor<T>(VisualTreeHelper.GetParent(from));
        }
    }    
}
