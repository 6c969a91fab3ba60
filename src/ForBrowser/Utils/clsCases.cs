/*
 * A case record with its captures, plus static SaveCases and LoadCases. These persist
 * GlobalWeb.lstCases as indented JSON, passed through UtilString.Encrypt and Decrypt with
 * UtilLic.sWebKeyEnDec, in the file named by GlobalVar.Glb_JsonCase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ForBrowser.Utils
{
    internal class clsCases
    {
        public string CaseName { get; set; }
        public string CaseNameDescr { get; set; }
        public DateTime dtCreation { get; set; }
        public string PcSerial { get; set; }
        public string LicenseKey { get; set; }
        public string IdUsr { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new case has a non-null capture list until a setter or the
        /// JSON assigns another.
        /// </summary>
        private List<clsCapture> lstCaptures = new List<clsCapture>();

        public List<clsCapture> LstCaptures
        {
            get { return lstCaptures; }
            set { lstCaptures = value; }
        }

        public static void SaveCases()
        {
            var options = new JsonSerializerOptions
            {
                WriteIndented = true
            };

            var jsonString = JsonSerializer.Serialize(GlobalWeb.lstCases, options);
            jsonString = UtilString.Encrypt(jsonString, UtilLic.sWebKeyEnDec);

            File.WriteAllText(GlobalVar.Glb_JsonCase, jsonString);
        }

        public static void LoadCases()
        {
            // With no file, GlobalWeb.lstCases keeps whatever it already held.
            if (File.Exists(GlobalVar.Glb_JsonCase))
            {
                var jsonString = File.ReadAllText(GlobalVar.Glb_JsonCase);
                jsonString = UtilString.Decrypt(jsonString, UtilLic.sWebKeyEnDec);

                // Clear empties the old list object, which any holder of it will see, before the
                // field is pointed at the deserialized list.
                GlobalWeb.lstCases.Clear();
                GlobalWeb.lstCases = JsonSerializer.Deserialize<List<clsCases>>(jsonString);
            }
        }
    }
}
