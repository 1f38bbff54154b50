// One short example of ConfigUtils (001): writes a PCO configuration with every kind of entry and
// reads each back. comments.txt in the working folder gives the comments written above the tags.
using System;
using ConfigUtils;

class Program
{
    static VAL_TOL Tolerance(int level)
    {
        VAL_TOL t = new VAL_TOL();
        t.Soglia_Bordo_Reguniforme = 10 * level;
        t.Soglia_Bordo_Reguniforme_Max = 10 * level + 5;
        t.Soglia_Bordo_Scritte = 20 * level;
        t.Soglia_Bordo_Scritte_Max = 20 * level + 5;
        t.Soglia_Reguniforme = 30 * level;
        t.Soglia_Reguniforme_Cont = 0.5 * level;
        t.Soglia_Scritte = 40 * level;
        t.Soglia_Scritte_Cont = 0.25 * level;
        return t;
    }

    static int Main(string[] args)
    {
        string path = args.Length > 0 ? args[0] : "pco-config.xml";

        clsXmlWriter writer = new clsXmlWriter();
        writer.SetFilePath(path);
        writer.CreateDocument();
        writer.AddSimpleEntry("MachineName", "Press 1");
        writer.AddInputSignalDuration("SignalInputDuration", 3, new int[] { 40, 50, 60 });
        writer.AddSovrapLen("SovrapLen", 2, new double[] { 12.5, 13.25 });
        writer.AddStaticOffset("StaticOffset", 3, new int[] { 0, 8, -4 });
        writer.AddRGBlineDistance("RGBlineDistance", 2, 4);
        writer.AddValoriTolleranze("Tolerances", Tolerance(3), Tolerance(2), Tolerance(1));
        writer.AddWaHCalibSettings("WaHCalib", 100, 200, 300, 400);
        writer.OpenPcoConfigTag("PcoConfig");
        for (int pco = 0; pco < 2; pco++) {
            writer.OpenPcoTag(pco);
            writer.AddPcoConfig("127.0.0." + (pco + 2), "C:\\pco\\pco.exe", "C:\\pco\\work" + pco, 1, 4096 + pco);
            writer.ClosePcoTag();
        }
        writer.ClosePcoConfigTag();
        writer.OpenPcoConfigTag("LightSettings");
        writer.OpenPcoTag(0);
        writer.OpenLightConfigTag();
        writer.CloseLightConfigTag();
        for (int setting = 0; setting < 2; setting++) {
            writer.OpenSettingTag(setting);
            for (int module = 0; module < 3; module++)
                writer.AddModule(module, module == 2 ? 0 : 1, 50 + 10 * setting + module);
            writer.CloseSettingTag();
        }
        writer.ClosePcoTag();
        writer.ClosePcoConfigTag();
        writer.SaveDocument();
        Console.WriteLine("Written {0}", path);

        clsXmlReader reader = new clsXmlReader();
        reader.LoadDocument(path);
        int valid = 0;
        Console.WriteLine("MachineName: {0} (valid {1})", reader.GetTagValue("MachineName", ref valid), valid);
        Console.WriteLine("SignalInputDuration: {0}", string.Join(" ", reader.GetSignalInputDuration("SignalInputDuration")));
        Console.WriteLine("SovrapLen: {0}", string.Join(" ", reader.GetSovrapLen("SovrapLen")));
        Console.WriteLine("StaticOffset: {0}", string.Join(" ", reader.GetStaticOffset("StaticOffset")));
        Console.WriteLine("RGBlineDistance: {0}", string.Join(" ", reader.GetRGBlineDistance("RGBlineDistance")));
        VAL_TOL[] tolerances = reader.GetValoriTolleranze("Tolerances");
        for (int i = 0; i < tolerances.Length; i++)
            Console.WriteLine("Tolerance {0}: edge {1}..{2}, text edge {3}..{4}, uniform {5} ({6}), text {7} ({8})", i,
                tolerances[i].Soglia_Bordo_Reguniforme, tolerances[i].Soglia_Bordo_Reguniforme_Max,
                tolerances[i].Soglia_Bordo_Scritte, tolerances[i].Soglia_Bordo_Scritte_Max,
                tolerances[i].Soglia_Reguniforme, tolerances[i].Soglia_Reguniforme_Cont,
                tolerances[i].Soglia_Scritte, tolerances[i].Soglia_Scritte_Cont);
        Console.WriteLine("WaHCalib: {0}", string.Join(" ", reader.GetWaHCalibSettings("WaHCalib")));
        for (int pco = 0; pco < 2; pco++)
            Console.WriteLine("PCO {0}: {1}", pco + 1, string.Join(" | ", reader.GetPcoConfig("PcoConfig", pco)));
        for (int setting = 0; setting < 2; setting++)
            for (int module = 0; module < 3; module++)
                Console.WriteLine("Light PCO 1 setting {0} module {1}: enabled/value {2}", setting + 1, module + 1,
                    string.Join("/", reader.GetLightVal("LightSettings", 0, setting, module)));
        return 0;
    }
}
