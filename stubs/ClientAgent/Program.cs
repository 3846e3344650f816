// Stand-in for the agent on the school's client PCs (not part of the product). One process
// plays every PC: it serves IClientService and IClientUserService at
// http://<the PC's address>:43200/, records each command it receives in the file given as its
// first argument, keeps each PC's state (power, logged-on user, input lock) and answers from it:
// info requests with that state, screenshot requests with a picture of the PC's "desktop"
// showing it. Wake-on-LAN packets on UDP 40000 switch a PC on.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using obvoTix.DirectoryService.ClientService;
using obvoTix.DirectoryService.ClientUserService;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;

class PcState
{
    public bool On = true;
    public bool InputBlocked;
    public string User;
    public string Mac;
}

[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any)]
class Agent : IClientService, IClientUserService
{
    static readonly ConcurrentDictionary<string, PcState> pcs = new ConcurrentDictionary<string, PcState>(StringComparer.OrdinalIgnoreCase);
    static string log;

    static PcState Pc(ComputerInfo info) => pcs.GetOrAdd(info.Name ?? info.IPAddress ?? "?", _ => new PcState());

    static void Record(string line)
    {
        lock (pcs) File.AppendAllText(log, DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
    }

    public StatusReport RunAction(ComputerInfo info)
    {
        PcState pc = Pc(info);
        pc.Mac = info.MacAdress ?? pc.Mac;
        Record(info.Name + " " + info.ClientAction);
        if (!pc.On)
            return new StatusReport().CreateCanceledStatusReport(info.Name + " ist ausgeschaltet.");
        switch (info.ClientAction)
        {
            case ClientActionType.Shutdown: case ClientActionType.Hibernate: case ClientActionType.Standby: pc.On = false; pc.User = null; break;
            case ClientActionType.LogOff: pc.User = null; break;
            case ClientActionType.BlockInput: pc.InputBlocked = true; break;
            case ClientActionType.Unlock: pc.InputBlocked = false; break;
            case ClientActionType.UserLogin: case ClientActionType.UserLogon: pc.User = info.LoggedOnUser?.UserName; break;
        }
        info.LoggedOnUser = pc.User == null ? null : new UserInfo { UserName = pc.User };
        info.Activate = pc.InputBlocked;
        StatusReport report = new StatusReport().CreateSuccessFullStatusReport(info.Name + " " + info.ClientAction);
        report.Client = info;
        return report;
    }

    public StatusReport GetDesktopScreenshot(ComputerInfo info)
    {
        PcState pc = Pc(info);
        Record(info.Name + " GetDesktopScreenshot");
        using (var bitmap = new Bitmap(320, 200))
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.Clear(pc.On ? Color.SteelBlue : Color.Black);
            graphics.DrawString(info.Name + "\n" + (pc.User ?? "niemand angemeldet") + (pc.InputBlocked ? "\nEingabe gesperrt" : ""), SystemFonts.DefaultFont, Brushes.White, 10, 10);
            var stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Jpeg);
            info.ScreenShot = stream;
        }
        StatusReport report = new StatusReport().CreateSuccessFullStatusReport(info.Name);
        report.Client = info;
        return report;
    }

    public void RunUserAction(ComputerInfo info)
    {
        Record(info.Name + " user " + info.ClientAction);
        if (info.ClientAction == ClientActionType.LogOffWeb || info.ClientAction == ClientActionType.UserLogOff) Pc(info).User = null;
    }

    static BasicHttpBinding Binding() => new BasicHttpBinding { MaxReceivedMessageSize = 5000000, HostNameComparisonMode = HostNameComparisonMode.StrongWildcard };

    static void Main(string[] args)
    {
        log = args.Length > 0 ? args[0] : "clientagent.log";
        var host = new ServiceHost(new Agent(), new Uri("http://localhost:43200/"));
        host.AddServiceEndpoint(typeof(IClientService), Binding(), "ClientService");
        host.AddServiceEndpoint(typeof(IClientUserService), Binding(), "ClientUserService");
        host.Open();
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 40000)))
        {
            Console.WriteLine("client agent listening on :43200 and udp 40000");
            while (true)
            {
                IPEndPoint from = null;
                byte[] packet = udp.Receive(ref from);
                if (packet.Length != 102 || !packet.Take(6).All(b => b == 0xFF)) continue;
                string mac = BitConverter.ToString(packet, 6, 6);
                Record("wake " + mac);
                foreach (PcState pc in pcs.Values.Where(p => p.Mac != null && p.Mac.Replace(":", "-").Equals(mac, StringComparison.OrdinalIgnoreCase)))
                    pc.On = true;
            }
        }
    }
}
