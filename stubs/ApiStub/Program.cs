// A stand-in for the client's backend API, not the real service. It answers the client's POST
// commands (api/ApiConstants.cs) on a loopback HttpListener with the XML that the client's parse
// methods (api/Api.cs) read, from state kept in memory. Billing is not rebuilt: accounts have no
// paid time and no free hours, no coupon exists, and a VPN configuration is answered UNPAID.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace ApiStub
{
    internal class Account
    {
        public int id;
        public string name;
        public string password;
        public string linkCode;
        public string paycode;
        public Account master;
        public readonly SortedDictionary<int, int> ports = new SortedDictionary<int, int>(); // in port -> out port
        public readonly List<string> replies = new List<string>(); // support messages not yet read
        public readonly List<string> commands = new List<string>(); // support commands not yet read
    }

    internal static class Program
    {
        private const string PUBLIC = " get_auth_data captcha checklogin register ";
        private const string PRIVATE = " auth connections ip get_limits get_ps_config chatread chatwrite support_status"
            + " get_questions_list send_ticket activate_coupon get_hour pay_methods get_longs get_linked_accounts"
            + " link_account unlink_account changepass get_forwarding_ports new_forwarding_port set_forwarding_port"
            + " del_forwarding_port updates uploadlog ";
        private const string GENERATED_DOMAIN = "eldenix"; // the client tells generated accounts by "@eldenix"
        private static readonly int[] FONT = { 31599, 11415, 29671, 29647, 23497, 31183, 31215, 29257, 31727, 31695 }; // 3x5 digits

        private static readonly Random random = new Random();
        private static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Account> generated = new Dictionary<string, Account>(); // by device uid
        private static readonly Dictionary<string, string> captchas = new Dictionary<string, string>(); // session -> code
        private static readonly Dictionary<string, DateTime> captchaTimes = new Dictionary<string, DateTime>();
        private static readonly List<string> tickets = new List<string>();
        private static readonly List<string> logs = new List<string>();
        private static readonly object state = new object(); // shared by the request loop and the console
        private static Account lastWriter; // the account that last wrote in the chat
        private static bool supportOnline = true;
        private static int nextId = 1000;
        private static int nextInPort = 30000;
        private static XmlDocument servers, faq, prices, update;
        private static Dictionary<string, string> fields;

        private static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8642/";
            Uri uri;
            if (!Uri.TryCreate(prefix, UriKind.Absolute, out uri) || !uri.IsLoopback)
            {
                Console.WriteLine("usage: ApiStub.exe http://127.0.0.1:PORT/ (loopback only)");
                return;
            }
            servers = load("servers.xml");
            faq = load("faq.xml");
            prices = load("prices.xml");
            update = load("update.xml");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("API stand-in (not the real service) listening on " + prefix);
            new Thread(support) { IsBackground = true }.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                lock (state)
                {
                    handle(context);
                }
            }
        }

        // The console is the support desk: a line is a reply to the account that last wrote in the chat,
        // "/cmd NAME" sends it a support command, "/offline" and "/online" switch the support status.
        private static void support()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string text = line.Trim();
                string[] words = text.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                lock (state)
                {
                    if (words[0] == "/offline" || words[0] == "/online")
                    {
                        supportOnline = words[0] == "/online";
                        Console.WriteLine("support is " + (supportOnline ? "online" : "offline"));
                    }
                    else if (words[0].StartsWith("/") && (words[0] != "/cmd" || words.Length < 2))
                    {
                        Console.WriteLine("unknown: {0} (a reply, /cmd NAME, /offline or /online)", text);
                    }
                    else if (lastWriter == null)
                    {
                        Console.WriteLine("refused: nobody has written in the chat yet");
                    }
                    else if (words[0] == "/cmd")
                    {
                        lastWriter.commands.Add(words[1].Trim());
                        Console.WriteLine("command {0} to {1}", words[1].Trim(), lastWriter.name);
                    }
                    else
                    {
                        lastWriter.replies.Add(text);
                        Console.WriteLine("reply to {0}: {1}", lastWriter.name, text);
                    }
                }
            }
        }

        private static XmlDocument load(string _name)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", _name));
            return document;
        }

        private static void handle(HttpListenerContext _context)
        {
            XmlDocument document = new XmlDocument();
            XmlElement api = document.CreateElement("api");
            document.AppendChild(api);
            string status;
            try
            {
                status = run(_context, api);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
                api.RemoveAll();
                status = "ERROR";
            }
            api.SetAttribute("code", status);
            Console.WriteLine("{0} {1} -> {2}", field("command"), field("username"), status);
            byte[] body = new UTF8Encoding(false).GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + document.OuterXml);
            _context.Response.StatusCode = 200;
            _context.Response.ContentType = "text/xml; charset=utf-8";
            _context.Response.ContentLength64 = body.Length;
            _context.Response.OutputStream.Write(body, 0, body.Length);
            _context.Response.Close();
        }

        // Every field is percent-encoded, the five fixed ones first, then the command's own.
        private static void parse(string _body)
        {
            fields = new Dictionary<string, string>();
            string[] pairs = _body.Split('&');
            for (int i = 0; i < pairs.Length; i++)
            {
                int equals = pairs[i].IndexOf('=');
                if (equals > 0)
                {
                    string value = pairs[i].Substring(equals + 1);
                    fields[pairs[i].Substring(0, equals)] = Uri.UnescapeDataString(value);
                }
            }
        }

        private static string field(string _name)
        {
            string value;
            return fields != null && fields.TryGetValue(_name, out value) ? value : "";
        }

        private static string run(HttpListenerContext _context, XmlElement _api)
        {
            fields = null;
            if (_context.Request.HttpMethod != "POST")
            {
                return "UNKNOWN_COMMAND";
            }
            using (StreamReader reader = new StreamReader(_context.Request.InputStream, Encoding.UTF8))
            {
                parse(reader.ReadToEnd());
            }
            string command = field("command");
            if (command.Length == 0 || command.Contains(" ") || !(PUBLIC + PRIVATE).Contains(" " + command + " "))
            {
                return "UNKNOWN_COMMAND";
            }
            Account account = null;
            if (PRIVATE.Contains(" " + command + " "))
            {
                accounts.TryGetValue(field("username"), out account);
                if (account == null || account.password != unbase64(field("password")))
                {
                    return account != null && command == "changepass" ? "WRONG_OLD_PASSWORD" : "UNAUTH";
                }
            }
            XmlElement element;
            switch (command)
            {
                case "get_auth_data":
                    if (!generated.TryGetValue(field("uid"), out account))
                    {
                        account = create("u" + hex(8) + "@" + GENERATED_DOMAIN, hex(12));
                        generated[field("uid")] = account;
                        Console.WriteLine("generated account {0} (partner '{1}')", account.name, field("partner"));
                    }
                    add(_api, "registered", null, "username", account.name, "password", base64(account.password), "paycode", account.paycode);
                    return "OK";
                case "captcha":
                    string session = hex(16), code = random.Next(10000, 100000).ToString();
                    captchas[session] = code;
                    captchaTimes[session] = DateTime.Now;
                    Console.WriteLine("captcha session {0} code {1}", session, code);
                    add(_api, "img", Convert.ToBase64String(png(code)), "session", session);
                    return "OK";
                case "checklogin":
                    string login = field("login");
                    if (!isEmail(login) || isGeneratedDomain(login))
                    {
                        return "WRONGUSERNAME";
                    }
                    return accounts.ContainsKey(login) ? "USEREXISTS" : "OK";
                case "register":
                    return register();
                case "auth":
                    return "OK";
                case "connections":
                    copy(_api, servers);
                    add(_api, "username", account.name);
                    return "OK";
                case "ip":
                    add(_api, "ip", _context.Request.RemoteEndPoint.Address.ToString(), "country", "NA", "city", "", "vpn", "0");
                    return "OK";
                case "get_limits":
                    add(_api, "limits", null, "time", "0", "hours", "0"); // no paid time, no free hours
                    return "OK";
                case "get_ps_config":
                    return "UNPAID";
                case "chatread":
                    foreach (string reply in account.replies)
                    {
                        add(_api, "msg", base64(reply), "nick", "support");
                    }
                    account.replies.Clear();
                    foreach (string supportCommand in account.commands)
                    {
                        add(_api, "runcmd", supportCommand);
                    }
                    account.commands.Clear();
                    return "OK";
                case "chatwrite":
                    string message = unbase64(field("msg"));
                    if (string.IsNullOrEmpty(message))
                    {
                        return "WRONG_MESSAGE";
                    }
                    Console.WriteLine("chat from {0}: {1}", account.name, message);
                    lastWriter = account;
                    return "OK";
                case "support_status":
                    return supportOnline ? "OK" : "OFFLINE";
                case "get_questions_list":
                    copy(_api, faq);
                    return "OK";
                case "send_ticket":
                    if (!isEmail(field("email")))
                    {
                        return "WRONG_EMAIL";
                    }
                    if (field("message").Trim().Length == 0)
                    {
                        return "EMPTY_MESSAGE";
                    }
                    tickets.Add(field("email") + ": " + field("message"));
                    Console.WriteLine("ticket #{0} from {1} <{2}>: {3}", tickets.Count, account.name, field("email"), field("message"));
                    return "OK";
                case "activate_coupon":
                    return "WRONG_COUPON"; // no coupon exists
                case "get_hour":
                    return "NO_FREE_HOURS";
                case "pay_methods":
                    add(_api, "paycode", account.paycode);
                    copy(_api, prices, "currency");
                    return "OK";
                case "get_longs":
                    copy(_api, prices, "packet", "long");
                    return "OK";
                case "get_linked_accounts":
                    element = add(_api, "users", null, "code", account.linkCode);
                    Account root = account.master ?? account;
                    foreach (Account other in accounts.Values)
                    {
                        if (other != account && (other == root || other.master == root))
                        {
                            add(element, "user", null, "id", other.id.ToString(), "username", other.name);
                        }
                    }
                    return "OK";
                case "link_account":
                    return link(account);
                case "unlink_account":
                    return unlink(account);
                case "changepass":
                    string password = unbase64(field("newpass"));
                    if (string.IsNullOrEmpty(password))
                    {
                        return "WRONG_PASSWORD";
                    }
                    account.password = password;
                    return "OK";
                case "get_forwarding_ports":
                    foreach (KeyValuePair<int, int> port in account.ports)
                    {
                        add(_api, "port", null, "in", port.Key.ToString(), "out", port.Value.ToString());
                    }
                    return "OK";
                case "new_forwarding_port":
                    int outPort = parsePort(field("port"));
                    if (outPort == 0)
                    {
                        return "WRONG_PORT";
                    }
                    if (account.ports.ContainsValue(outPort))
                    {
                        return "PORT_EXISTS";
                    }
                    account.ports[nextInPort++] = outPort;
                    return "OK";
                case "set_forwarding_port":
                    int inPort = parsePort(field("in"));
                    outPort = parsePort(field("out"));
                    if (!account.ports.ContainsKey(inPort))
                    {
                        return "NO_SUCH_PORT";
                    }
                    if (outPort == 0)
                    {
                        return "WRONG_PORT";
                    }
                    account.ports[inPort] = outPort;
                    return "OK";
                case "del_forwarding_port":
                    return account.ports.Remove(parsePort(field("port"))) ? "OK" : "NO_SUCH_PORT";
                case "updates":
                    copy(_api, update);
                    return "OK";
                case "uploadlog":
                    string log = unbase64(field("data"));
                    if (log == null)
                    {
                        return "WRONG_DATA";
                    }
                    logs.Add(log);
                    Console.WriteLine("log #{0} from {1}: {2} bytes", logs.Count, account.name, Encoding.UTF8.GetByteCount(log));
                    return "OK";
            }
            return "UNKNOWN_COMMAND";
        }

        private static string register()
        {
            string session = field("session"), username = field("new_username"), password = unbase64(field("pass"));
            if (!captchas.ContainsKey(session) || DateTime.Now - captchaTimes[session] > TimeSpan.FromMinutes(10))
            {
                return "ERRORSESSION";
            }
            if (captchas[session] != field("code"))
            {
                return "ERRORCODE";
            }
            if (!isEmail(username) || string.IsNullOrEmpty(password))
            {
                return "WRONGUSERNAME";
            }
            if (isGeneratedDomain(username))
            {
                return "NOT_SUPPORTED_MAIL";
            }
            if (accounts.ContainsKey(username))
            {
                return "USEREXISTS";
            }
            captchas.Remove(session);
            captchaTimes.Remove(session);
            Console.WriteLine("registered account {0}", create(username, password).name);
            return "OK";
        }

        // The code is the link code of the account that becomes the master of this one's group.
        private static string link(Account _account)
        {
            Account owner = null;
            foreach (Account other in accounts.Values)
            {
                if (other.linkCode == field("code"))
                {
                    owner = other;
                }
            }
            if (owner == null)
            {
                return "NO_SUCH_CODE";
            }
            Account root = owner.master ?? owner;
            if (root == (_account.master ?? _account))
            {
                return "WRONG_ACCOUNT";
            }
            foreach (Account other in accounts.Values)
            {
                if (other.master == _account)
                {
                    other.master = root;
                }
            }
            _account.master = root;
            return "OK";
        }

        private static string unlink(Account _account)
        {
            Account root = _account.master ?? _account;
            foreach (Account other in accounts.Values)
            {
                if (other.id.ToString() == field("id") && (other == root || other.master == root))
                {
                    if (other == root)
                    {
                        return "NO_MASTER_DELETE";
                    }
                    other.master = null;
                    return "OK";
                }
            }
            return "WRONG_ACCOUNT";
        }

        private static Account create(string _name, string _password)
        {
            Account account = new Account
            {
                id = nextId++, name = _name, password = _password, linkCode = hex(8).ToUpperInvariant(), paycode = hex(12)
            };
            accounts[_name] = account;
            return account;
        }

        private static XmlElement add(XmlElement _parent, string _name, string _text, params string[] _attributes)
        {
            XmlElement element = _parent.OwnerDocument.CreateElement(_name);
            for (int i = 0; i < _attributes.Length - 1; i += 2)
            {
                element.SetAttribute(_attributes[i], _attributes[i + 1]);
            }
            if (_text != null)
            {
                element.InnerText = _text;
            }
            _parent.AppendChild(element);
            return element;
        }

        // Copies the data file's top elements (those named, or all) into the answer.
        private static void copy(XmlElement _api, XmlDocument _source, params string[] _names)
        {
            foreach (XmlNode node in _source.DocumentElement.ChildNodes)
            {
                if (node is XmlElement && (_names.Length == 0 || Array.IndexOf(_names, node.Name) >= 0))
                {
                    _api.AppendChild(_api.OwnerDocument.ImportNode(node, true));
                }
            }
        }

        private static bool isEmail(string _text)
        {
            int at = _text.IndexOf('@');
            return at > 0 && at == _text.LastIndexOf('@') && _text.IndexOf('.', at) > at + 1 && !_text.EndsWith(".") && !_text.Contains(" ");
        }

        private static bool isGeneratedDomain(string _email)
        {
            return _email.Substring(_email.IndexOf('@') + 1).Split('.')[0].Equals(GENERATED_DOMAIN, StringComparison.OrdinalIgnoreCase);
        }

        private static int parsePort(string _text)
        {
            int port;
            return int.TryParse(_text, out port) && port > 0 && port < 65536 ? port : 0;
        }

        private static string hex(int _length)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < _length; i++)
            {
                builder.Append(random.Next(16).ToString("x"));
            }
            return builder.ToString();
        }

        private static string base64(string _text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(_text));
        }

        private static string unbase64(string _text)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(_text));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        // A grayscale PNG of the code: dark 3x5 digits, scaled up, on a noisy light background.
        private static byte[] png(string _code)
        {
            const int scale = 4;
            int width = (_code.Length * 4 + 1) * scale, height = 7 * scale;
            byte[] raw = new byte[(width + 1) * height]; // each row starts with filter type 0
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int column = x / scale - 1, row = y / scale - 1;
                    bool ink = column >= 0 && row >= 0 && row < 5 && column % 4 < 3 && column / 4 < _code.Length
                        && ((FONT[_code[column / 4] - '0'] >> (14 - row * 3 - column % 4)) & 1) == 1;
                    raw[y * (width + 1) + 1 + x] = (byte)(ink ? 30 + random.Next(40) : 190 + random.Next(66));
                }
            }
            MemoryStream zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x01);
            using (DeflateStream deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
            {
                deflate.Write(raw, 0, raw.Length);
            }
            uint a = 1, b = 0;
            foreach (byte value in raw)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }
            writeUInt(zlib, (b << 16) | a);
            MemoryStream header = new MemoryStream();
            writeUInt(header, (uint)width);
            writeUInt(header, (uint)height);
            header.Write(new byte[] { 8, 0, 0, 0, 0 }, 0, 5);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            writeChunk(png, "IHDR", header.ToArray());
            writeChunk(png, "IDAT", zlib.ToArray());
            writeChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void writeChunk(Stream _stream, string _type, byte[] _data)
        {
            writeUInt(_stream, (uint)_data.Length);
            byte[] typeAndData = new byte[4 + _data.Length];
            Encoding.ASCII.GetBytes(_type).CopyTo(typeAndData, 0);
            _data.CopyTo(typeAndData, 4);
            _stream.Write(typeAndData, 0, typeAndData.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte value in typeAndData)
            {
                crc ^= value;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            writeUInt(_stream, ~crc);
        }

        private static void writeUInt(Stream _stream, uint _value)
        {
            _stream.Write(new byte[] { (byte)(_value >> 24), (byte)(_value >> 16), (byte)(_value >> 8), (byte)_value }, 0, 4);
        }
    }
}
