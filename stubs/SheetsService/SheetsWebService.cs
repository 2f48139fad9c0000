// Stand-in for the spreadsheet web service that the editor's GoogleDataConnector reads and writes (a script
// published over the game's spreadsheets): an HTTP server on this machine, started by whoever uses it, serving the
// spreadsheets of a folder. A spreadsheet is a folder named by its id, a sheet a tab-separated file in it named
// <sheet>.tsv, its first line the column names. action=GetData answers a sheet's rows as a JSON array of objects by
// column name (numbers and TRUE/FALSE as such, empty cells left out); action=SetData sets the second column of the
// row whose first column is val1 to val2, adding the row when there is none. A wrong pass is answered with the JSON
// string "Incorrect Password.", a sheet that is not there with 404.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class SheetsWebService : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly string folder;
    readonly string password;
    readonly object fileLock = new object();

    // The address to give the connector as its webServiceUrl.
    public string Url { get; private set; }

    public SheetsWebService(string folder, string password)
    {
        this.folder = folder;
        this.password = password;

        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        Url = "http://localhost:" + port + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    void Answer(HttpListenerContext context)
    {
        var query = context.Request.QueryString;
        string file = Path.Combine(folder, query["ssid"] ?? "", (query["sheet"] ?? "") + ".tsv");
        int status = 200;
        string body;
        lock (fileLock)
        {
            if (query["pass"] != password)
                body = "\"Incorrect Password.\"";
            else if (!File.Exists(file))
            {
                status = 404;
                body = "No sheet named " + query["sheet"];
            }
            else if (query["action"] == "GetData")
                body = GetData(file);
            else if (query["action"] == "SetData")
                body = SetData(file, query["val1"], query["val2"]);
            else
            {
                status = 400;
                body = "Unknown action " + query["action"];
            }
        }

        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    static string GetData(string file)
    {
        string[] lines = File.ReadAllLines(file);
        string[] columns = lines[0].Split('\t');
        var rows = new JArray();
        foreach (string line in lines.Skip(1))
        {
            string[] cells = line.Split('\t');
            var row = new JObject();
            for (int i = 0; i < columns.Length && i < cells.Length; i++)
            {
                if (cells[i] != "")
                    row[columns[i]] = Cell(cells[i]);
            }
            rows.Add(row);
        }
        return rows.ToString(Formatting.None);
    }

    static JValue Cell(string text)
    {
        long integer;
        double number;
        if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
            return new JValue(integer);
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            return new JValue(number);
        if (text == "TRUE" || text == "FALSE")
            return new JValue(text == "TRUE");
        return new JValue(text);
    }

    static string SetData(string file, string key, string value)
    {
        List<string> lines = File.ReadAllLines(file).ToList();
        int row = lines.FindIndex(1, line => line.Split('\t')[0] == key);
        if (row < 0)
        {
            lines.Add(key + "\t" + value);
        }
        else
        {
            string[] cells = lines[row].Split('\t');
            if (cells.Length < 2)
                Array.Resize(ref cells, 2);
            cells[1] = value;
            lines[row] = string.Join("\t", cells);
        }
        File.WriteAllLines(file, lines);
        return "\"Saved.\"";
    }

    public void Dispose()
    {
        listener.Close();
    }
}
