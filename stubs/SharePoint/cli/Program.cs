// Command line of the SharePoint stand-in (not part of the product): does what a SharePoint
// user or the farm would do.
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Farm;

static class Program
{
    const string Usage = @"spfarm items      <web url> <list title>
spfarm add        <web url> <list title> Field=Value ...
spfarm update     <web url> <list title> <id> Field=Value ...
spfarm delete     <web url> <list title> <id>
spfarm activate   <feature folder> <web url>
spfarm deactivate <feature folder> <web url>
spfarm runjob     <timer job name>
spfarm reset      (the farm is filled again from the site content file on next use)";

    static int Main(string[] args)
    {
        try
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "items": return Items(args[1], args[2]);
                case "add": return Save(args[1], args[2], null, args.Skip(3));
                case "update": return Save(args[1], args[2], args[3], args.Skip(4));
                case "delete":
                    using (SPSite site = new SPSite(args[1]))
                        site.OpenWeb().Lists[args[2]].GetItemById(int.Parse(args[3])).Delete();
                    return 0;
                case "activate": Features.Activate(args[1], args[2]); return 0;
                case "deactivate": Features.Deactivate(args[1], args[2]); return 0;
                case "runjob": Microsoft.SharePoint.Administration.SPJobDefinition.Run(args[1]); return 0;
                case "reset":
                    if (Directory.Exists(FarmStore.Folder)) Directory.Delete(FarmStore.Folder, true);
                    return 0;
                default: Console.Error.WriteLine(Usage); return 2;
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    static int Items(string webUrl, string listTitle)
    {
        using (SPSite site = new SPSite(webUrl))
        {
            SPList list = site.OpenWeb().Lists[listTitle];
            foreach (SPListItem item in list.Items)
                Console.WriteLine(item.ID + "\t" + string.Join("\t", list.Fields.Cast<SPField>().Select(f => f.InternalName + "=" + item[f.InternalName])));
        }
        return 0;
    }

    static int Save(string webUrl, string listTitle, string id, System.Collections.Generic.IEnumerable<string> values)
    {
        using (SPSite site = new SPSite(webUrl))
        {
            SPList list = site.OpenWeb().Lists[listTitle];
            SPListItem item = id == null ? list.Items.Add() : list.GetItemById(int.Parse(id));
            foreach (string value in values)
            {
                int split = value.IndexOf('=');
                item[value.Substring(0, split)] = value.Substring(split + 1);
            }
            item.Update();
            Console.WriteLine(item.ID);
        }
        return 0;
    }
}
