// Stand-in for the vendor's SxCOM_LIB.SxCOM (BCII scales): ConvertData.Convert turns the PLU csv
// file into "<type>.dat" after the field list of the format file (.if); TRxData.Ethernet "sends"
// that file by writing it under <program folder>/scales/<ip>/. No network is used.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace SxCOM_LIB.SxCOM
{
    internal static class SxPath
    {
        // The driver hands Windows paths ("...\\SxCOM"); make them usable on this system too.
        internal static string Fix(string p) { return p.Replace('\\', Path.DirectorySeparatorChar); }

        internal static readonly Encoding Utf8 = new UTF8Encoding(false);
    }

    public class ConvertData
    {
        /// <summary>Reads dir/file (csv lines) and dir/iffile (a line of field names, comma separated; '#' starts a comment line),
        /// writes dir/type.dat. 0 = success.</summary>
        public int Convert(string dir, string file, string type, string iffile)
        {
            try
            {
                dir = SxPath.Fix(dir);
                File.Delete(Path.Combine(dir, type + ".dat"));
                string[] fields = File.ReadAllLines(Path.Combine(dir, iffile))
                    .Last(l => l.Trim() != "" && !l.StartsWith("#")).Split(',');
                string[] lines = File.ReadAllLines(Path.Combine(dir, file), Encoding.UTF8)
                    .Where(l => l.Trim() != "").ToArray();
                if (fields.Length < 2 || lines.Length == 0) return -1;
                StringBuilder sb = new StringBuilder();
                foreach (string line in lines)
                {
                    string[] v = line.Split(',');
                    if (v.Length < fields.Length) return -2;
                    sb.Append(type);
                    for (int i = 0; i < fields.Length; i++) sb.Append(" " + fields[i].Trim() + "=" + v[i]);
                    sb.AppendLine();
                }
                File.WriteAllText(Path.Combine(dir, type + ".dat"), sb.ToString(), SxPath.Utf8);
                return 0;
            }
            catch (Exception) { return -1; }
        }
    }

    public class TRxData
    {
        /// <summary>command "S TYPE" sends dir/TYPE.dat to the scale at ip. 0 = success.</summary>
        public int Ethernet(string dir, string ip, int port, string command)
        {
            try
            {
                dir = SxPath.Fix(dir);
                string[] cmd = command.Split(' ');
                if (cmd.Length != 2 || cmd[0] != "S") return -1;
                string data = File.ReadAllText(Path.Combine(dir, cmd[1] + ".dat"), Encoding.UTF8);
                string scale = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dir)), "scales", ip);
                Directory.CreateDirectory(scale);
                File.WriteAllText(Path.Combine(scale, cmd[1] + ".txt"), "port=" + port + "\n" + data, SxPath.Utf8);
                return 0;
            }
            catch (Exception) { return -1; }
        }
    }
}
