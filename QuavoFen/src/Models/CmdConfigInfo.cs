/*
 * Pairs a file name with its configuration data as plain strings.
 */
using Newtonsoft.Json;

namespace QuavoFen.Models
{
    public class CmdConfigInfo
    {
        public string FileName { get; set; }
        public string ConfigInfoData { get; set; }
    }
}
