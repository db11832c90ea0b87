/*
 * Lets a signed-in user start or stop a background email executable under a Windows account typed
 * into the form, and tracks each run in the trans_appprocdetail table. The Start click refuses a
 * second start when an open row already exists for that account. StartProcess then writes two
 * settings files for the account, launches the executable and records its process id. The Stop
 * click finds the open row, kills the process with that id and stamps the row's end time. Both
 * paths report the outcome to the browser through startup alert scripts.
 */
using System;

using System.Data;

using System.Configuration;


using System.Web;

using System.Web.Security;

using System.Web.UI;

using System.Web.UI.WebControls;

using System.Web.UI.WebControls.WebParts;

using System.Web.UI.HtmlControls;

using System.Diagnostics;

using System.IO;

using System.Text;

using System.Security;



public class Admin_BL_StartFitEmail : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected TextBox txtCmpName;
    protected RequiredFieldValidator RequiredFieldValidator1;
    protected TextBox txtUser;
    protected RequiredFieldValidator RequiredFieldValidator2;
    protected TextBox txtPassword;
    protected RequiredFieldValidator RequiredFieldValidator3;
    protected Button btnStart;
    protected Button btnStop;
    protected HtmlForm form1;

    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    GenericMethod oGenericMethod;
    /// <summary>
    /// Rows affected by the last insert or update; a value above zero is taken as success.
    /// </summary>
    int noofrows = 0;
    int ProcessId;
    string webTxtPath = string.Empty;
    string web1TxtPath = string.Empty;
    string emailConPath = string.Empty;
    string userFolderPath = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session only registers the sign-off script; the rest of Page_Load still runs.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }

        this.Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");


        // Page_Load runs before the button click events, so the domain the handlers read from
        // txtCmpName is always this machine's name, replacing whatever was posted.
        txtCmpName.Text = System.Environment.MachineName;
    }

    ///*** Start the Process
    private void StartProcess(string processPath, string procDomain, string userName, string userPwd)
    {
        // This local shadows the oGenericMethod field, which stays unset here.
        GenericMethod oGenericMethod = new GenericMethod();
        string settingsConnection = string.Empty;
        string crmFolderPath = string.Empty;

        //*** Direcyory Create
        emailConPath = "C:\\emailconnection";
        oGenericMethod.IsDirectoryExist(emailConPath, true, "P");

        userFolderPath = emailConPath + "\\" + userName;
        // Resolving both paths rejects names that climb out of the root folder; for example a name
        // of ..\x resolves beside the root, fails the prefix test, and returns before anything is
        // created or started.
        if (!Path.GetFullPath(userFolderPath).StartsWith(Path.GetFullPath(emailConPath + "\\")))
        {
            this.Page.ClientScript.RegisterStartupScript(GetType(), "JScript15", "<script language='javascript'>alert('Invalid User Name!!!');</script>");
            return;
        }
        oGenericMethod.IsDirectoryExist(userFolderPath, true, "P");
        //***

        webTxtPath = userFolderPath + "\\web.txt";
        web1TxtPath = userFolderPath + "\\web1.txt";

        // Read the web setting Values
        string webPath = System.Web.HttpContext.Current.Server.MapPath("..\\..\\web.txt");
        string[] webLineArray = System.IO.File.ReadAllLines(webPath);

        // A later matching line overwrites an earlier one. A matching line without value= makes
        // IndexOf return -1, and Substring then throws outside the try below.
        foreach (string line in webLineArray)
        {
            if (line.Contains("DBConnectionDefault"))
            {
                // For a line such as <add key="DBConnectionDefault" value="abc"/>, the substring
                // from value= is value="abc"/>, and the three Replace calls leave abc.
                settingsConnection = line.Substring(line.IndexOf("value="), (line.Length - line.IndexOf("value=")));
                settingsConnection = settingsConnection.Replace("/>", "");
                settingsConnection = settingsConnection.Replace("value=", "");
                settingsConnection = settingsConnection.Replace("\"", "");
            }

            if (line.Contains("CRMfolderNameWithPath"))
            {
                crmFolderPath = line.Substring(line.IndexOf("value="), (line.Length - line.IndexOf("value=")));
                crmFolderPath = crmFolderPath.Replace("/>", "").Replace("value=", "").Replace("\"", "");
            }
        }

        //**** Write the Values to Document
        string settingConValue = settingsConnection.Trim();
        string crmFolderValue = crmFolderPath.Trim();

        //**** Base64 encoding
        crmFolderValue = Convert.ToBase64String(Encoding.Unicode.GetBytes(crmFolderValue));
        settingConValue = Convert.ToBase64String(Encoding.Unicode.GetBytes(settingConValue));

        // These files are written before the try, so a failure here is not caught and the folder
        // is not removed.
        System.IO.File.WriteAllText(webTxtPath, settingConValue);
        System.IO.File.WriteAllText(web1TxtPath, crmFolderValue);
        

        //*** Start the Process
        Process startEmailService;

        try
        {
            startEmailService = new Process();

            //Set this to true if you don't want to display the console window of the service that gets started by this utility
            startEmailService.StartInfo.CreateNoWindow = true;
            // UseShellExecute must be false to pass UserName, Domain and Password, and to redirect
            // standard streams.
            startEmailService.StartInfo.UseShellExecute = false;
            // Redirect the output that the service sends to Console so that the service does not try to write to it when it is running in background.
            startEmailService.StartInfo.RedirectStandardOutput = true;
            startEmailService.StartInfo.RedirectStandardInput = true;

            startEmailService.StartInfo.FileName = processPath;
            startEmailService.StartInfo.UserName = userName;
            startEmailService.StartInfo.Domain = procDomain;
            startEmailService.StartInfo.Password = GetSecureString(userPwd);

            startEmailService.StartInfo.Arguments = userName;
            
            startEmailService.Start();
            // Reading the redirected output asynchronously keeps the pipe drained so the child is
            // not held up writing to the console.
            startEmailService.BeginOutputReadLine();
            noofrows = 0;
            // The row stores the new process id, the start time, the session user and the Windows
            // account, doubling apostrophes in the text values. StopProcess later reads this row
            // and closes it by setting its end time.
            noofrows = oDBEngine.InsurtFieldValue("trans_appprocdetail",
                        "appprocdetail_mainid,appprocdetail_processid,appprocdetail_startdatetime,appprocdetail_userid,appprocdetail_timeinterval,AppProcDetail_WindowUser",
                            "'99','" + startEmailService.Id + "','" + oDBEngine.GetDate().ToString() + "','" + Session["userid"].ToString().Trim().Replace("'", "''") + "','300000','" + userName.Replace("'", "''") + "'");

            if (noofrows > 0)
            {
                this.Page.ClientScript.RegisterStartupScript(GetType(), "JScript15", "<script language='javascript'>alert('Service Started Successfully!!!');</script>");
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(GetType(), "JScript15", "<script language='javascript'>alert('Some Problem Occurring to Start Service!!!');</script>");
            }

        }
        catch (Exception exception)
        {
            // Any failure from launching or recording removes the account's folder together with
            // both settings files.
            System.IO.Directory.Delete(userFolderPath, true);

            this.Page.ClientScript.RegisterStartupScript(GetType(), "JScript15", "<script language='javascript'>alert('" + exception.Message + "');</script>");
        }
    }

    ///*** Stop the Process
    private void StopProcess(string processPath, string procDomain, string userName, string userPwd)
    {
        noofrows = 0;

        oGenericMethod = new GenericMethod();

        string sqlUserName = userName.Replace("'", "''");
        // Only rows with no end time count, so an account can be started again once its last run
        // has been stopped.
        DataTable dt = oDBEngine.GetDataTable("Select * from Trans_AppProcdetail Where AppProcDetail_WindowUser='" + sqlUserName + "' and appprocdetail_enddatetime is null");

        

        if (!oGenericMethod.isObjNull("DT", dt, 1))
        {

            try
            {
                // Column index 2 is read as the process id, so this relies on that column's
                // position in the table; only the first open row is used.
                ProcessId = Convert.ToInt32(dt.Rows[0][2]);

                // If no process has that id, KillProcess returns quietly and the open rows are
                // still closed below.
                KillProcess(ProcessId);
                // Every open row for the account gets the end time, not just the first one read.
                noofrows = oDBEngine.SetFieldValue("trans_appprocdetail", "appprocdetail_enddatetime='" + oDBEngine.GetDate().ToString() + "'", "AppProcDetail_WindowUser='" + sqlUserName + "' and appprocdetail_enddatetime is null");


                // When no row is updated, no alert is shown.
                if (noofrows > 0)
                {
                    this.Page.ClientScript.RegisterStartupScript(GetType(), "JScript15", "<script language='javascript'>alert('Service Stoped Successfully!!!');</script>");
                }
            }

            catch (Exception exception)
            {
                this.Page.ClientScript.RegisterStartupScript(GetType(), "JScript15", "<script language='javascript'>alert('" + exception.Message + "');</script>");
            }
        }
        else
        {
            this.Page.ClientScript.RegisterStartupScript(GetType(), "JScript15", "<script language='javascript'>alert('No Email Service Found to Stop For this User!!!');</script>");
        }
    }




    public void KillProcess(int pid)
    {
        // Scans every running process and kills only the first whose id matches; no match leaves
        // all processes untouched.
        Process[] pList = Process.GetProcesses();

        foreach (Process p in pList)
        {
            if (p.Id == pid)
            {
                p.Kill();
                return;
            }
        }
        return;
    }

    public static SecureString GetSecureString(string str)
    {
        SecureString secureString = new SecureString();
        // Copies each character of str; an empty string gives an empty SecureString. MakeReadOnly
        // keeps later code from changing the value.
        foreach (char chr in str)
        {
            secureString.AppendChar(chr);
        }

        secureString.MakeReadOnly();
        return secureString;
    }

    protected void btnStart_Click(object sender, EventArgs e)
    {
        // Without a session user the click does nothing, which avoids dereferencing
        // Session["userid"] when the row is recorded.
        if (Session["userid"] == null)
        {
            return;
        }

        string processPath = System.Web.HttpContext.Current.Server.MapPath("..\\..\\fitSendEmail.exe");
        
        string userName = txtUser.Text.Trim();
        string userPwd = txtPassword.Text.Trim();
        string procDomain = txtCmpName.Text.Trim();

        DataTable dt = oDBEngine.GetDataTable("Select * from Trans_AppProcdetail Where AppProcDetail_WindowUser='" + userName.Replace("'", "''") + "' and appprocdetail_enddatetime is null");

        oGenericMethod = new GenericMethod();
        // StartProcess runs only when isObjNull returns true for the lookup of this account's open
        // rows; otherwise the user is told a service is already running.
        if (oGenericMethod.isObjNull("DT", dt, 1))
        {
            StartProcess(processPath, procDomain, userName, userPwd);
        }
        else
        {
            this.Page.ClientScript.RegisterStartupScript(GetType(), "JScript15", "<script language='javascript'>alert('Service already Running For this User!!!');</script>");
        }
    }


    /// <summary>
    /// Uses the same session guard as Start and passes the form values through; StopProcess uses
    /// only the user name to find and close the run.
    /// </summary>
    protected void btnStop_Click(object sender, EventArgs e)
    {
        if (Session["userid"] == null)
        {
            return;
        }

        string processPath = System.Web.HttpContext.Current.Server.MapPath("..\\..\\fitSendEmail.exe");

        string userName = txtUser.Text.Trim();
        string userPwd = txtPassword.Text.Trim();
        string procDomain = txtCmpName.Text.Trim();
        
        StopProcess(processPath, procDomain, userName, userPwd);
    }
}
