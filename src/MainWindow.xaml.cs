/*
 * Copies contact categories read from a contacts web page, or from a CSV file, into Skype groups.
 * On load the window checks Skype through Skype4COM and sets a scripting object on its embedded
 * browser. When a page whose address contains "contacts" finishes loading, a polling script
 * injected into that page sends back one line per contact through ScriptHelper.SendMessage. The
 * callback then rebuilds the static MsnUser.Users list, which the list view shows. The import
 * button walks that list to create groups and add each handle, and Export and Parse write and read
 * the same list, so import always works on whatever was loaded last.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.IO;

/// <summary>
/// One contact row; only Name and Status raise PropertyChanged, so the list view refreshes those
/// two columns when import changes Status, but not Handle or Categories.
/// </summary>
public class MsnUser : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// The single list shared by the page callback, Parse, Export and import. It is replaced rather
    /// than cleared on each load, so the list view's ItemsSource has to be set again afterwards.
    /// </summary>
    public static List<MsnUser> Users = new List<MsnUser>();

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string name)
    {
        // Copying the event to a local first means a handler removed between the null check and
        // the call cannot leave a null delegate to invoke.
        System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }

    public static string Export()
    {
        StringBuilder sb = new StringBuilder();
        foreach (var u in Users)
        {
            sb.AppendFormat("{0},{1}\r\n", u.Handle, string.Join("|", u.Categories));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Fills a local list and assigns Users only after every line has passed, so one bad line
    /// leaves the previous list in place. The error is shown in a message box and is not rethrown.
    /// </summary>
    public static void Parse(string csv)
    {
        try
        {
            List<MsnUser> list = new List<MsnUser>();
            using (StringReader sr = new StringReader(csv))
            {
                string line = null;
                while ((line = sr.ReadLine()) != null)
                {
                    string[] ary = line.Split(',');
                    // Exactly two fields are required, so a comma inside a category fails. An
                    // empty line also fails, because it splits into a single field.
                    if (ary.Length != 2 || !ary[0].StartsWith("1:"))
                        throw new ApplicationException("Invalid data [" + line + "]!\nex: 1:name@mail.com.tw,MSN-GroupName");
                    list.Add(new MsnUser()
                    {
                        Handle = ary[0],
                        Categories = string.IsNullOrEmpty(ary[1]) ? new string[0] : ary[1].Split('|')
                    });
                }
            }
            Users = list;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error: " + ex.Message);
        }
    }

    public string Handle { get; set; }

    public string CategoryDisp
    {
        get
        {
            return string.Join(", ", Categories);
        }
    }
    public string[] Categories { get; set; }

    private string _name;
    public string Name
    {
        get { return _name; }
        set
        {
            _name = value;
            OnPropertyChanged("Name");
        }
    }


    /// <summary>
    /// Starts as "waiting"; the page callback sets it to "-" and import sets it to "V".
    /// </summary>
    private string _status = "waiting";
    public string Status
    {
        get { return _status; }
        set
        {
            _status = value;
            OnPropertyChanged("Status");
        }
    }

}

namespace MSNCatgTool
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Marked ComVisible so it can be set as the browser's ObjectForScripting, which lets page
        /// script call window.external.SendMessage. Messages are dropped while ProcMessage is null.
        /// </summary>
        [ComVisible(true)]
        public class ScriptHelper
        {
            public void SendMessage(string msg)
            {
                if (ProcMessage!=null) ProcMessage(msg);
            }
            public Action<string> ProcMessage=null;
        }

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies every key of the chosen dictionary over the window's own Resources. Later lookups
        /// through this.Resources[...] pick up the new language, while status lines that were
        /// already added keep their old text. Any value other than "zh-TW" loads the default file.
        /// </summary>
        private void SetLanguageDictionary(string lang)
        {
            ResourceDictionary dict = new ResourceDictionary();
            switch (lang)
            {
                case "zh-TW":
                    dict.Source = new Uri("Resources\\StringRes.zh-TW.xaml", UriKind.Relative);
                    break;
                default:
                    dict.Source = new Uri("Resources\\StringRes.xaml", UriKind.Relative);
                    break;
            }
            foreach (string rn in dict.Keys)
            {
                this.Resources[rn] = dict[rn];
            }
        }

        ScriptHelper sh = new ScriptHelper();

        /// <summary>
        /// Set only at load time; it keeps the import button disabled even after contact data
        /// arrives.
        /// </summary>
        bool skype4ComFailed = false;
        /// <summary>
        /// Uses late binding by ProgID, with throwOnError set to true, so a missing registration
        /// lands in the catch instead of returning a null type.
        /// </summary>
        private bool skypeReady()
        {
            object skype4com = null;
            try
            {
                Type type = Type.GetTypeFromProgID("Skype4COM.Skype", true);
                skype4com = Activator.CreateInstance(type);
            }
            catch (Exception)
            {
                MessageBox.Show("Skype4COM failure!");
                return false;
            }
            if (!((dynamic)skype4com).Client.IsRunning)
            {
                MessageBox.Show("Skype is not running!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The scripting object is attached before the first navigation, so the script injected
        /// later finds window.external ready. StatusChange routes StatusInfo text to the status
        /// label.
        /// </summary>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            if (!skypeReady())
            {
                skype4ComFailed = true;
                StatusInfo.Add("**Warning**: Skype not ready!!");
            }
            browser.ObjectForScripting = sh;
            StatusInfo.StatusChange = s=>{lbStatus.Content = s;};
            browser.Navigate("http://tools-blog.example/post-2013-02-28-skype-msn-category-tool-125.aspx#MsnCatgToolv126");
        }

        private void browser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            browser.Visibility = System.Windows.Visibility.Hidden;
            loadingIcon.Visibility = System.Windows.Visibility.Visible;
        }

        private void browser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            browser.Visibility = System.Windows.Visibility.Visible;
            loadingIcon.Visibility = System.Windows.Visibility.Hidden;
            // The callback is replaced on each matching load, so only the latest contacts page
            // feeds the list.
            if (e.Uri.ToString().Contains("contacts"))
            {
                StatusInfo.Add(this.Resources["WaitRead"].ToString());
                // Each reply replaces the list and each of its lines becomes a user; lines without
                // the "1:" handle prefix are dropped, and every category gets "MSN-" so the import
                // can later recognise its own groups.
                sh.ProcMessage = s =>
                {
                    MsnUser.Users = new List<MsnUser>();
                    string[] lines = s.Split('\n');
                    foreach (string line in lines)
                    {
                        string[] ary = line.Split(',');
                        if (!ary[0].StartsWith("1:"))
                            continue;
                        MsnUser.Users.Add(new MsnUser()
                        {
                            Handle = ary[0],
                            Categories = (string.IsNullOrEmpty(ary[1]) ? 
                                        this.Resources["Uncategorized"].ToString() : ary[1]).Split('/').Select(o => string.IsNullOrEmpty(o) ? string.Empty : "MSN-" + o).ToArray(),
                            Name = ary[2],
                            Status = "-"
                        });
                    }
                    // Reassigned because the list object was replaced above.
                    contList.ItemsSource = MsnUser.Users;
                    StatusInfo.Add(this.Resources["DataReady"].ToString());
                    if (!skype4ComFailed) btnImport.IsEnabled = true;
                };
                // The script polls every 100 ms until the contact data holds at least one person.
                // It then maps category ids to names, and for each account marked 'WL' that is not
                // a 'SKYPE' entry it emits "handle,cat1/cat2,display name". It sends all lines at
                // once and stops its timer, so it sends a single batch per load.
                browser.InvokeScript("eval", @"var hnd=setInterval(function() 
{ 
    if (window.$WLXContacts && window.$WLXContacts.persons && window.$WLXContacts.persons.length)
    {

var contacts = window.$WLXContacts.persons;
var ary = window.$WLXContacts.categories;
var categories = {};
for (var i = 0; i < ary.length; i++) {
    categories[ary[i][0]] = ary[i][1];
}
var result = [];
for (var i = 0; i < contacts.length; i++) {
    var c = contacts[i];
    var acnts = c[1];
    var msn = {};
    for (var j = 0; j < acnts.length; j++) {
        var a = acnts[j];
        if (a[a.length - 2] == 'SKYPE') continue;
        if (a[4] == 'WL') {
            msn.handle = a[3][0];
            msn.disp = c[2];
            var ary = c[12];
            msn.catg = [];
            for (var k = 0; ary && k < ary.length; k++) {
                msn.catg.push(categories[ary[k]]);
            }
            if (msn.handle)
                result.push(msn.handle + ',' + msn.catg.join('/') + ',' + msn.disp);
        }        
    }
}
window.external.SendMessage(result.join('\n'));

    clearInterval(hnd);
    }
}, 100);
");
            }
        }

        /// <summary>
        /// Binds through a fixed CLSID to the typed SKYPE4COMLib interface. It then offers to
        /// delete existing "MSN-" groups, indexes the remaining groups by display name, and creates
        /// any missing category group before adding each handle.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Type type = Type.GetTypeFromCLSID(new Guid("830690FC-BF2F-47A6-AC2D-330BCB402664"));
                SKYPE4COMLib.Skype skype = (SKYPE4COMLib.Skype)Activator.CreateInstance(type);
                if (!skype.Client.IsRunning)
                {
                    MessageBox.Show("Skype is not running!");
                    return;
                }
                Dictionary<string, SKYPE4COMLib.Group> dicGroups = new Dictionary<string,SKYPE4COMLib.Group>();
                List<SKYPE4COMLib.Group> objGrpToDel = new List<SKYPE4COMLib.Group>();
                foreach (SKYPE4COMLib.Group g in skype.Groups)
                {
                    // Collecting first keeps the deletions out of the loop that enumerates
                    // skype.Groups.
                    if (g.DisplayName.StartsWith("MSN-")) objGrpToDel.Add(g);
                }
                if (objGrpToDel.Count > 0)
                {
                    // The resource text stores "\n" as two literal characters, so they are turned
                    // into real newlines. The format receives at most five indented names and the
                    // total count.
                    if (MessageBox.Show(string.Format(this.Resources["RemGrpMsg"].ToString().Replace("\\n","\n"), 
                        string.Join("\n", objGrpToDel.Select(o => "  " + o.DisplayName).Take(5).ToArray()), objGrpToDel.Count),
                        this.Resources["RemGrpCaption"].ToString(), MessageBoxButton.YesNo)==MessageBoxResult.Yes)
                    {
                        foreach (var o in objGrpToDel)
                        {
                            skype.DeleteGroup(o.Id);
                        }
                    }
                }
                // Groups are read again after any deletion so that removed groups are not reused.
                // If the user declined, the existing "MSN-" groups are reused and receive the
                // users. When two groups share a display name, the first one seen wins.
                foreach (SKYPE4COMLib.Group g in skype.Groups)
                {
                    if (string.IsNullOrEmpty(g.DisplayName)) continue;
                    if (dicGroups.ContainsKey(g.DisplayName)) continue;
                    dicGroups.Add(g.DisplayName, g);
                }
                foreach (MsnUser u in MsnUser.Users)
                {
                    // The user is marked before any of its groups are added.
                    u.Status = "V";
                    foreach (string cn in u.Categories)
                    {
                        // Skips the empty names that come from empty category segments.
                        if (string.IsNullOrEmpty(cn)) continue;
                        if (!dicGroups.ContainsKey(cn))
                        {
                            SKYPE4COMLib.Group newgrp = skype.CreateGroup(cn);
                            // Adding the new group to the dictionary lets later users in the same
                            // category reuse it instead of creating a duplicate.
                            dicGroups.Add(cn, newgrp);
                            StatusInfo.Add(this.Resources["SetCategory"].ToString() +"[" + cn + "]...");
                        }
                        dicGroups[cn].AddUser(u.Handle);
                    }
                }
                string allDone = this.Resources["AllDone"].ToString();
                MessageBox.Show(allDone);
                StatusInfo.Add(allDone);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        private void btnTaiwan_Click(object sender, RoutedEventArgs e)
        {
            SetLanguageDictionary("zh-TW");
        }

        private void btnUS_Click(object sender, RoutedEventArgs e)
        {
            SetLanguageDictionary("en-US");
        }
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // After the user logs in, reading starts only once a page whose address contains
            // "contacts" finishes loading.
            browser.Navigate("http://people.live.com");
            StatusInfo.Add(this.Resources["PleaseLogin"].ToString());
        }

        /// <summary>
        /// Writes whatever Users currently holds and overwrites the chosen file.
        /// </summary>
        private void btnExpContacts_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "CSV|*.csv";
            if (sfd.ShowDialog()==true)
            {
                try
                {
                    File.WriteAllText(sfd.FileName, MsnUser.Export());
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Parse shows its own parse errors, so this catch handles file read failures. ItemsSource
        /// is set even when parsing failed, and in that case it shows the previous list. The import
        /// button is not enabled here.
        /// </summary>
        private void btnImpContacts_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "CSV|*.csv";
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    MsnUser.Parse(File.ReadAllText(ofd.FileName));
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: " + ex.Message);
                }
                contList.ItemsSource = MsnUser.Users;
            }
        }

    }
}
