/*
 * Checks DeviceID against this Linux machine's own DMI files and machine-id, and checks
 * MachineInfo against the Evritra endpoint of the stub message server. The first test builds each
 * expected value from the same files and fallbacks it expects DeviceID to use. The second writes a
 * data file keyed by this machine's serial number and checks how the answer is cut.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Evvitor.PCCarer.Client.Framework.Communication;
using Xunit;

namespace Communication.Tests
{
    public class DeviceInfoTests
    {
        static string FirstLine(string path)
        {
            // Returns null when the file is absent, so callers can chain fallbacks with ??. An
            // existing but empty file throws instead, because index 0 of an empty array is out of
            // range.
            return File.Exists(path) ? File.ReadAllLines(path)[0].Trim() : null;
        }

        static string Dmi(string name)
        {
            return FirstLine("/sys/class/dmi/id/" + name);
        }

        [Fact]
        public void DeviceIdGivesThisMachinesValues()
        {
            string machineId = FirstLine("/etc/machine-id");
            Assert.Equal(Dmi("product_serial") ?? machineId ?? "", DeviceID.GetPsn());
            // A 32-character machine-id is split 8-4-4-4-12 into UUID form. An id of any other
            // length doesn't match the pattern and is left unchanged.
            Assert.Equal(Dmi("product_uuid") ?? (machineId == null ? null
                : Regex.Replace(machineId, "^(.{8})(.{4})(.{4})(.{4})(.{12})$", "$1-$2-$3-$4-$5")), DeviceID.GetUUID());
            Assert.Equal(Dns.GetHostName(), DeviceID.GetPCName());
            Assert.Equal(Dmi("product_version"), DeviceID.GetProductVersion());
            string sku = Dmi("product_sku"), name = Dmi("product_name");
            // string.Join treats a null as empty and Trim removes the dangling separator. For
            // example, sku null and name X give ";X", which becomes X.
            Assert.Equal(sku == null && name == null ? null : string.Join(";", new[] { sku, name }).Trim(';'), DeviceID.GetPNList());
        }

        [Fact]
        public void MachineInfoIsCutAfterTheFirstLetterFollowingADigit()
        {
            string psn = DeviceID.GetPsn();
            string data = Path.Combine(Helpers.TempDir(), "data.xml");
            File.WriteAllText(data, "<Messages><Machine SN='" + psn + "' Info='联想 ThinkPad 20ABC 其他' /></Messages>");
            var server = Helpers.StartMessageServer(data, new List<string>());
            try
            {
                // In "20ABC" the first letter after a digit is the A after the 0, so the text ends
                // right after it.
                Assert.Equal("联想 ThinkPad 20A", MachineInfo.GetMachineInfo(psn));

                // no letter after a digit: the whole answer
                File.WriteAllText(data, "<Messages><Machine SN='" + psn + "' Info='联想 ThinkPad' /></Messages>");
                Assert.Equal("联想 ThinkPad", MachineInfo.GetMachineInfo(psn));
            }
            finally
            {
                Helpers.Stop(server);
            }
        }
    }
}
