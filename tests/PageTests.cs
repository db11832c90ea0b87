/*
 * Drives the email-service start page over HTTP with a client that keeps cookies: it signs in
 * through a posted form, then posts the page back with its hidden view state and a button, and
 * reads the alert text from the response. Each test instance gets its own random user name, so
 * rows in trans_appprocdetail and per-user settings folders from different tests don't mix.
 * Results are checked outside the page as well: the run's newest database row, the process command
 * line under /proc, and the settings files decoded from Base64 UTF-16.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using Xunit;

// Drives the site that start.sh serves over HTTP, as a browser does.
public class PageTests
{
    const string Site = "http://127.0.0.1:8080/";
    const string PageUrl = Site + "Admin/BL/StartFitEmail.aspx";
    const string Database = "Host=127.0.0.1;Database=fitemail;Username=fitemail;Password=fitemail";
    /// <summary>
    /// Four levels up from the test binary's output folder.
    /// </summary>
    static readonly string SiteRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

    /// <summary>
    /// The cookie container holds the session cookie from SignIn, so every later Click on this
    /// client is signed in.
    /// </summary>
    readonly HttpClient browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
    /// <summary>
    /// Eight hex characters of a new GUID, for example "user3f9a0c1b".
    /// </summary>
    readonly string user = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);

    [Fact]
    public async Task OpenPage_ShowsComputerName_AndSignsOffWithoutSession()
    {
        string page = await browser.GetStringAsync(PageUrl);
        Assert.Contains("value=\"" + Environment.MachineName + "\" name=\"txtCmpName\"", page);
        Assert.Contains("<script>SignOff();</script>", page);
        // Without a session the response has no alert, so Click returns "" because the regex finds
        // no match.
        Assert.Equal("", await Click("btnStart", "Start"));

        page = await SignIn();
        Assert.Contains("name=\"txtCmpName\"", page);
        Assert.DoesNotContain("<script>SignOff();</script>", page);
    }

    [Fact]
    public async Task Start_RunsProgramRecordsRunWritesSettings_AndRefusesSecondStart()
    {
        await SignIn();
        Assert.Equal("Service Started Successfully!!!", await Click("btnStart", "Start"));

        var (processId, ended) = LastRun();
        Assert.False(ended);
        // /proc cmdline separates arguments with NUL bytes, so the user name must be the program's
        // first argument.
        Assert.Contains("fitSendEmail.exe\0" + user, File.ReadAllText("/proc/" + processId + "/cmdline"));
        Assert.Equal(Database, UserSetting("web.txt"));
        Assert.Equal("C:\\CRM", UserSetting("web1.txt"));

        Assert.Equal("Service already Running For this User!!!", await Click("btnStart", "Start"));
        await Click("btnStop", "Stop");

        // A name with path segments is refused, and no folder for it appears in the site root.
        Assert.Equal("Invalid User Name!!!", await Click("btnStart", "Start", name: "../../" + user));
        Assert.False(Directory.Exists(Path.Combine(SiteRoot, user)));
    }

    [Fact]
    public async Task Stop_KillsProgramClosesRun_AndSaysWhenNoneRuns()
    {
        await SignIn();
        await Click("btnStart", "Start");
        int processId = LastRun().processId;
        // A fresh client has no cookies, so Stop gets no alert and the run stays open.
        Assert.Equal("", await Click("btnStop", "Stop", new HttpClient()));
        Assert.False(LastRun().ended);

        Assert.Equal("Service Stoped Successfully!!!", await Click("btnStop", "Stop"));
        // Waits up to 50 × 100 ms, five seconds, for the killed process to leave /proc.
        for (int i = 0; i < 50 && Directory.Exists("/proc/" + processId); i++) Thread.Sleep(100);
        Assert.False(Directory.Exists("/proc/" + processId));
        Assert.True(LastRun().ended);

        Assert.Equal("No Email Service Found to Stop For this User!!!", await Click("btnStop", "Stop"));
    }

    async Task<string> SignIn()
    {
        var response = await browser.PostAsync(Site + "stubs/SignIn.aspx", new FormUrlEncodedContent(new Dictionary<string, string> { ["userid"] = "tester" }));
        return await response.Content.ReadAsStringAsync();
    }

    // Posts the page back with the user's name and the button; returns the message that the page alerts.
    async Task<string> Click(string button, string text, HttpClient client = null, string name = null)
    {
        client ??= browser;
        string page = await client.GetStringAsync(PageUrl);
        var form = new Dictionary<string, string>
        {
            ["__VIEWSTATE"] = Hidden(page, "__VIEWSTATE"),
            ["__EVENTVALIDATION"] = Hidden(page, "__EVENTVALIDATION"),
            ["txtCmpName"] = Environment.MachineName,
            ["txtUser"] = name ?? user,
            ["txtPassword"] = "secret",
            [button] = text,
        };
        var response = await client.PostAsync(PageUrl, new FormUrlEncodedContent(form));
        // The lazy match takes the first alert's text up to its first "')".
        return Regex.Match(await response.Content.ReadAsStringAsync(), @"alert\('(.*?)'\)").Groups[1].Value;
    }

    /// <summary>
    /// Gives "" when the field is absent.
    /// </summary>
    static string Hidden(string page, string name) => Regex.Match(page, "id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;

    // The user's folder C:\emailconnection\<user> lands as a plain name in the site root under Mono.
    string UserSetting(string file) =>
        Encoding.Unicode.GetString(Convert.FromBase64String(File.ReadAllText(Path.Combine(SiteRoot, "C:\\emailconnection\\" + user + "\\" + file))));

    (int processId, bool ended) LastRun()
    {
        using var connection = new NpgsqlConnection(Database);
        connection.Open();
        // The highest id is the newest run; the second column is true once an end time is set.
        using var command = new NpgsqlCommand("select appprocdetail_processid, appprocdetail_enddatetime is not null from trans_appprocdetail where appprocdetail_windowuser = @user order by appprocdetail_id desc limit 1", connection);
        command.Parameters.AddWithValue("user", user);
        using var reader = command.ExecuteReader();
        // Fails the test when the user has no recorded run.
        Assert.True(reader.Read());
        return (reader.GetInt32(0), reader.GetBoolean(1));
    }
}
