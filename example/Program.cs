// Plays the calling program's part: records the operations named on the command line into the
// SQLite file named first, then lists the trail.
// dotnet run --project example -- trilha.db "Abriu cadastro" "Fechou cadastro"
using System.Globalization;
using NorroDex;

CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
ADODB.Connection cn = new ADODB.Connection();
cn.Open("Data Source=" + args[0]);
try {
    cn.Execute("SELECT COUNT(*) FROM SIS_TRILHA_EXECUCAO", out _, 0);
} catch (Exception) {
    cn.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SIS_TRILHA_EXECUCAO.sql")), out _, -1);
}

using CRTrilhaAuditoria trilha = new CRTrilhaAuditoria();
trilha.CR_iConexao = cn;
trilha.CR_iClasseBD = 0;
trilha.CR_iAuditAtiva = true;
trilha.CR_Inicializa();
trilha.CR_aCodEmpresa = "001";
trilha.CR_aUserID = Environment.UserName;
trilha.CR_aNomeComputador = Environment.MachineName;
trilha.CR_aNroModulo = 1;
foreach (string operacao in args.Skip(1)) {
    if (!trilha.CR_Registra(operacao)) {
        Console.WriteLine($"Erro {trilha.CR_oCodErro}: {trilha.CR_oMsgErro}");
    }
}

for (trilha.CR_MontaSet(); trilha.CR_oRetorno == 0; trilha.CR_LeProximo()) {
    Console.WriteLine($"{trilha.CR_oDataExecucao} {trilha.CR_oHoraExecucao} {trilha.CR_oIdUsuario}@{trilha.CR_aNomeComputador} módulo {trilha.CR_aNroModulo}: {trilha.CR_oOperacaoExecutada}");
}
if (trilha.CR_oRetorno == 2) {
    Console.WriteLine($"Erro {trilha.CR_oCodErro}: {trilha.CR_oMsgErro}");
}
cn.Close();
