/*
 * Helpers for a desktop app: the process bitness, total CPU load from WMI, scaled-down copies of
 * pictures, and reading and writing values under the app's HKLM registry key. The OEM key methods
 * keep a multi-string value as a list without repeats. Set_OEM_Key appends a name. Remove_OEM_Key
 * rebuilds the list through Set_OEM_Key. Add_to_Own_List checks Get_OEM_Key first and then calls
 * Set_OEM_Key. GetColorSetting reads the 32-bit registry view and turns raw values into the
 * strings callers expect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using Microsoft.Win32;
using System.Management;
using System.Linq;

namespace TaltaLin.HelpFunc {
    class MyHelper
    {
        /// <summary>
        /// True when pointers are 8 bytes, that is, when the current process runs as 64-bit; it
        /// says nothing about the operating system.
        /// </summary>
        public static bool Is64bit
        {
            get { return IntPtr.Size == 8; }
        }

        public static string CurrentCPUusage
        {
            get 
            {
                // Win32_PerfFormattedData_PerfOS_Processor returns one row per logical processor
                // plus an aggregate row named "_Total".
                ManagementObjectSearcher cpuMonitor = new ManagementObjectSearcher("select * from Win32_PerfFormattedData_PerfOS_Processor");
                var allCPUInfo = cpuMonitor.Get().Cast<ManagementObject>().Select(mo => new { Name = mo["Name"], Usage = mo["PercentProcessorTime"] }).ToList();
                // Only the "_Total" row is kept, so the result is the load over all processors
                // together rather than that of one core.
                var sumCPU = from x in allCPUInfo where x.Name.ToString() == "_Total" select x.Usage;
                return sumCPU.SingleOrDefault().ToString()+" %";
            }
        }

        /// <summary>
        /// Returns the path of a copy whose longer side equals longSide, or "" if the file is
        /// missing, not jpg/png/bmp/gif, or already fits within longSide on both sides.
        /// </summary>
        public static string ResizeImage(string strFilePath, int longSide)
        {
            string tmpSuffixName = "_s";
            
            if(!File.Exists(strFilePath)) return "";
            //檢查檔名是否合法 或是大於指定大小之尺寸
            if(Path.GetExtension(strFilePath).ToLower()!=".jpg" 
                && Path.GetExtension(strFilePath).ToLower()!=".png" 
                && Path.GetExtension(strFilePath).ToLower()!=".bmp" 
                && Path.GetExtension(strFilePath).ToLower()!=".gif")
            {
                return "";
            }

            float resizeRatio;
            int newWidth,newHeight;
            Image imgOriginal= Image.FromFile(strFilePath);
            // Nothing is written for pictures that already fit, and callers get "" as in the other
            // early exits.
            if(imgOriginal.Width<=longSide && imgOriginal.Height<=longSide)
            {
                imgOriginal.Dispose();
                return "";
            }

            //取得等比例之尺寸
            if(imgOriginal.Width>imgOriginal.Height)
            {
                resizeRatio= (float)longSide/(float)imgOriginal.Width;
            }
            else
            {
                resizeRatio= (float)longSide/(float)imgOriginal.Height;
            }
            // The cast to int truncates, so a side can come out one pixel short of the exact
            // scaled value.
            newWidth= (int)(imgOriginal.Width*resizeRatio);
            newHeight= (int)(imgOriginal.Height*resizeRatio);
            
            Bitmap bmpResized= new Bitmap(imgOriginal, new System.Drawing.Size(newWidth, newHeight));

            // The copy goes into a "temp" folder next to the entry executable and is named from
            // the original plus "_s"; for example, photo.jpg becomes temp\photo_s.jpg.
            String filePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            filePath = Path.Combine(filePath, "temp");

            String newfile = String.Format(@"{0}\{1}{2}{3}",
                                                    filePath,
                                                    Path.GetFileNameWithoutExtension(strFilePath),
                                                    tmpSuffixName,
                                                    Path.GetExtension(strFilePath));
            // The picture is saved in the format of the file it was read from.
            bmpResized.Save(newfile, imgOriginal.RawFormat);
            bmpResized.Dispose();
            imgOriginal.Dispose();

            return newfile;
        }

        public static void Add_to_Own_List(String Owner)
        {
            string[] oem_key_value;
            oem_key_value = Get_OEM_Key("Owner");
            // An owner already in the list is skipped; if the value does not exist, Get_OEM_Key
            // returns {"N/A"}, so any real name is added.
            if (Array.IndexOf(oem_key_value, Owner) != -1)
                return;
            else
                Set_OEM_Key(Owner,"Owner");

            return;
        }
        
        public static void Set_OEM_Key(String Program_name,String Key_name)
        {
            RegistryKey rk;
            string[] s_name = new string[1];

            // CreateSubKey opens the key, or creates it if it is missing, so rk is not null here.
            rk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\GIGABYTE\\AppCenter\\ApInfo\\Cloudstation_PC", RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (rk.GetValue(Key_name) != null)
            {
                s_name = (string[])rk.GetValue(Key_name);
                // A name is appended only if it is not already present, so repeated calls leave
                // one copy and keep the earlier order.
                if (Array.IndexOf(s_name, Program_name) == -1)
                {
                    Array.Resize(ref s_name, s_name.Length + 1);
                    s_name[s_name.Length - 1] = Program_name;
                }
            }
            else
                s_name[0] = Program_name;
            rk.SetValue(Key_name, s_name, RegistryValueKind.MultiString);
            rk.Close();
        }

        public static void Remove_OEM_Key(String Program_name,String Key_name)
        {
            RegistryKey rk;
            string[] s_name;

            rk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\GIGABYTE\\AppCenter\\ApInfo\\Cloudstation_PC");
            if(rk.GetValue(Key_name)!=null)
            {
                s_name = (string[])rk.GetValue(Key_name);
                // The value is deleted and then rebuilt by passing each other name to Set_OEM_Key,
                // which keeps the order; if the removed name was the only entry, the value stays
                // deleted.
                rk.DeleteValue(Key_name);
                for (int i = 0; i < s_name.Length; i++)
                {
                    if (!s_name[i].Equals(Program_name))
                        Set_OEM_Key(s_name[i], Key_name);
                }
            }
            rk.Close();

            return;
        }

        public static String[] Get_OEM_Key(String Key_name)
        {
            RegistryKey rk;
            string[] ret_value= new String[1];

            rk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\GIGABYTE\\AppCenter\\ApInfo\\Cloudstation_PC");
            // A missing value comes back as the single element "N/A" instead of null, so callers
            // can always index [0].
            if (rk.GetValue(Key_name) != null)
                ret_value = (string[])rk.GetValue(Key_name);
            else
                ret_value[0] = "N/A";
            rk.Close();

            return ret_value;
        }

        public static string GetColorSetting(string key_name)
        {
            String color_name ="Green";
            // Registry32 reads the 32-bit view, so on 64-bit Windows a 64-bit process sees the
            // WOW6432Node copy of the key.
            RegistryKey hklm= RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey rk = hklm.OpenSubKey("software\\gigabyte\\appcenter", RegistryKeyPermissionCheck.ReadSubTree);
            if(rk==null)
                hklm.Close();
            if(key_name.Equals("color"))
            {
                if(rk==null)
                    return "Blue";
                else if (rk.GetValue(key_name) != null)
                {
                    // A "color" DWORD maps 0 to Blue, 1 to Orange, 2 to Green and 3 to Red; any
                    // other integer keeps the initial "Green".
                    switch((int)rk.GetValue(key_name))
                    {
                        case 0:
                            color_name = "Blue";
                            break;
                        case 1:
                            color_name = "Orange";
                            break;
                        case 2:
                            color_name = "Green";
                            break;
                        case 3:
                            color_name = "Red";
                            break;
                    }
                }
                else
                    color_name = "Blue";
            }    
            else if (key_name.Equals("Type"))
            {
                if (rk == null)
                    return "0";
                else if (rk.GetValue(key_name) != null)
                {
                    // "Type" is read as a string: exactly "AOR" gives "1", and any other text or a
                    // missing value gives "0".
                    if (((string)rk.GetValue(key_name)).Equals("AOR"))
                        color_name = "1";
                    else
                        color_name = "0";
                }
                else
                    color_name = "0";
            }
            else
            {
                if (rk == null)
                    return "0";
                else if (rk.GetValue(key_name) != null)
                {
                    // Any other key is read as an integer flag: 0 or missing gives "0", and any
                    // nonzero value gives "1".
                    if ((int)rk.GetValue(key_name) == 0)
                        color_name = "0";
                    else
                        color_name = "1";
                }
                else
                    color_name = "0";
            }

            rk.Close();
            hklm.Close();
            return color_name;
        }

        public static object Get_Reg_KeyValue(string KeyName)
        {
            RegistryKey rk;
            object RetValue;

            rk = Registry.LocalMachine.CreateSubKey("software\\gigabyte\\appcenter\\apinfo\\cloudstation_PC", RegistryKeyPermissionCheck.ReadWriteSubTree);

            // Returns the raw registry object, or null if the value is missing; callers must cast
            // it to the stored kind.
            RetValue = rk.GetValue(KeyName);

            rk.Close();
            return RetValue;
        }

        public static void Set_Reg_KeyValue(string KeyName,string KeyValue)
        {
            RegistryKey rk;
           
            rk = Registry.LocalMachine.CreateSubKey("software\\gigabyte\\appcenter\\apinfo\\cloudstation_PC", RegistryKeyPermissionCheck.ReadWriteSubTree);

            // The value is always written as REG_SZ, replacing any earlier value of another kind
            // under the same name.
            rk.SetValue(KeyName, KeyValue, RegistryValueKind.String);

            rk.Close();
        }

        public static bool CheckIE_Version()
        {
            RegistryKey rk1;
            object ret_value;

            rk1 = Registry.LocalMachine.CreateSubKey("software\\Microsoft\\Internet Explorer", RegistryKeyPermissionCheck.ReadSubTree);
            ret_value = rk1.GetValue("Version");
            rk1.Close();

            string strTemp = (string)ret_value;

            // Only the first character of the version string is kept; for example, "11.0.9600"
            // becomes "1" and "8.0.7601" becomes "8".
            strTemp = strTemp.Remove(1, strTemp.Length-1);

            // Only a version starting with 8 returns false; any other leading digit returns true.
            if (strTemp.Equals("8"))
                return false;
            else
                return true;
        }
    }
}
