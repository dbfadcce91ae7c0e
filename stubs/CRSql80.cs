// Stand-in for CRSql80, the maker's SQL translator: turns the generic SQL that CRAudit77 writes
// into SQLite's. $[text] becomes a quoted literal; @date, written as the current culture writes
// dates, becomes the text that the ADODB stand-in stores for a DATE.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CRSql80 {
    public class CRSql {
        public string CR_SQLGerado { get; private set; } = "";
        public string CR_MsgErro { get; private set; } = "";

        public bool CR_Traduz(string pSql, bool pOpcao) {
            string sErro = "";
            string sGerado = Regex.Replace(pSql, @"\$\[(.*?)\]|@([^\s)]+)", m => {
                if (m.Groups[1].Success) {
                    return "'" + m.Groups[1].Value.Replace("'", "''") + "'";
                }
                if (DateTime.TryParse(m.Groups[2].Value, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime dData)) {
                    return "'" + dData.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                }
                sErro = "Data inválida: " + m.Value;
                return m.Value;
            });
            CR_MsgErro = sErro;
            CR_SQLGerado = sErro == "" ? sGerado : "";
            return sErro == "";
        }
    }
}
