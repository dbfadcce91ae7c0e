/*
 * These tests check the audit object against a fresh in-memory SQLite database built from the
 * shipped schema. Each test builds the object with Nova, records entries with CR_Registra and
 * opens a listing with CR_MontaSet. It then walks that listing with Lidas, which moves on through
 * CR_LeProximo while CR_oRetorno stays 0. Nova sets the connection before CR_Inicializa and sets
 * company and user after it, and a test may change them between calls.
 */
using System.Globalization;
using ADODB;
using CRLib80;
using NorroDex;
using Xunit;

namespace CRAudit77.Tests;

// One class, so that the tests run one at a time: the audit objects are shared, as in VB6.
public class CRTrilhaAuditoriaTests
{
    /// <summary>
    /// The schema is read once from the test output folder, so the .sql file must be copied there;
    /// ErroDoBancoChegaAoChamador also runs it a second time, late.
    /// </summary>
    private static readonly string Esquema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SIS_TRILHA_EXECUCAO.sql"));

    // A calling program's set-up, on a fresh SQLite database made from the shipped schema.
    private static CRTrilhaAuditoria Nova(string userID, bool comTabela = true)
    {
        // Dates are read and written as day/month/year under pt-BR, which the format checks and
        // the ToString("d") and DateTime.Parse round trips in the tests rely on.
        CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        Connection cn = new Connection();
        // Each ":memory:" connection has its own empty database, so no test sees another's rows.
        cn.Open("Data Source=:memory:");
        if (comTabela)
        {
            // Without this step no table exists, which is how the database-error path is reached.
            cn.Execute(Esquema, out _, -1);
        }
        CRTrilhaAuditoria trilha = new CRTrilhaAuditoria { CR_iConexao = cn, CR_iClasseBD = 0, CR_iAuditAtiva = true };
        trilha.CR_Inicializa();
        trilha.CR_aCodEmpresa = "001";
        trilha.CR_aUserID = userID;
        return trilha;
    }

    // Reads the listing that CR_MontaSet opened to its end, as "user operation".
    private static List<string> Lidas(CRTrilhaAuditoria trilha)
    {
        List<string> lidas = new List<string>();
        // The loop stops at the first non-zero CR_oRetorno, and the assertion below then requires
        // that to be 1, the normal end; a 2 from a failed read fails the test.
        for (; trilha.CR_oRetorno == 0; trilha.CR_LeProximo())
        {
            lidas.Add(trilha.CR_oIdUsuario + " " + trilha.CR_oOperacaoExecutada);
        }
        Assert.Equal(1, trilha.CR_oRetorno);
        return lidas;
    }

    [Fact]
    public void RegistraEListaPorUsuarioDoMaisNovo()
    {
        using CRTrilhaAuditoria trilha = Nova("ana");
        Assert.True(trilha.CR_Registra("A1"));
        // The "$$" prefix is not listed, and the expected order is by user, then newest first
        // within a user: "ana A2", "ana A1", "bia B1".
        Assert.True(trilha.CR_Registra("$$A2"));
        trilha.CR_aUserID = "bia";
        Assert.True(trilha.CR_Registra("B1"));

        trilha.CR_MontaSet();
        Assert.Matches(@"^\d\d/\d\d/\d{4}$", trilha.CR_oDataExecucao);
        Assert.Matches(@"^\d\d:\d\d:\d\d$", trilha.CR_oHoraExecucao);
        Assert.Equal(new[] { "ana A2", "ana A1", "bia B1" }, Lidas(trilha));
    }

    [Fact]
    public void CifroesSeguemOHorarioDoServidorSegundoASegundo()
    {
        using CRTrilhaAuditoria trilha = Nova("ana");
        // With "@@" as the user, the entry is still expected under "ana", the user set before.
        trilha.CR_aUserID = "@@";
        Assert.True(trilha.CR_Registra("$$X"));
        Assert.True(trilha.CR_Registra("$$Y"));

        trilha.CR_MontaSet();
        TimeSpan horaY = TimeSpan.Parse(trilha.CR_oHoraExecucao);
        trilha.CR_LeProximo();
        Assert.Equal("ana X", trilha.CR_oIdUsuario + " " + trilha.CR_oOperacaoExecutada);
        // The two "$$" entries are expected exactly one second apart, with Y listed first: if Y
        // reads 10:00:01, X must read 10:00:00.
        Assert.Equal(TimeSpan.FromSeconds(1), horaY - TimeSpan.Parse(trilha.CR_oHoraExecucao));
    }

    [Fact]
    public void FiltraPorUsuarioDatasEEmpresa000()
    {
        using CRTrilhaAuditoria trilha = Nova("ana");
        trilha.CR_Registra("A1");
        trilha.CR_aUserID = "bia";
        trilha.CR_Registra("B1");
        // An entry under company "000" is expected in the listing for company "002", while the
        // "001" entries are not.
        trilha.CR_aCodEmpresa = "000";
        trilha.CR_Registra("Z1");

        trilha.CR_aCodEmpresa = "002";
        trilha.CR_MontaSet();
        DateTime hoje = DateTime.Parse(trilha.CR_oDataExecucao);
        Assert.Equal(new[] { "bia Z1" }, Lidas(trilha));

        trilha.CR_aCodEmpresa = "001";
        trilha.CR_MontaSet("ana");
        Assert.Equal(new[] { "ana A1" }, Lidas(trilha));
        // The range covers today, so A1 is in it; a range starting tomorrow finds nothing.
        trilha.CR_MontaSet("ana", hoje.AddDays(-1).ToString("d"), hoje.AddDays(1).ToString("d"));
        Assert.Equal(new[] { "ana A1" }, Lidas(trilha));
        trilha.CR_MontaSet("ana", hoje.AddDays(1).ToString("d"), hoje.AddDays(2).ToString("d"));
        Assert.Empty(Lidas(trilha));
        // A lone start date means "up to" that date.
        trilha.CR_MontaSet("ana", hoje.AddDays(-1).ToString("d"));
        Assert.Empty(Lidas(trilha));
        // The given day itself counts, so an entry made today is included.
        trilha.CR_MontaSet("ana", hoje.ToString("d"));
        Assert.Equal(new[] { "ana A1" }, Lidas(trilha));
    }

    [Fact]
    public void LimpaOsRegistrosDoUsuario()
    {
        using CRTrilhaAuditoria trilha = Nova("ana");
        trilha.CR_Registra("A1");
        trilha.CR_aUserID = "bia";
        trilha.CR_Registra("B1");

        // Only ana's entries go, and CR_oRetorno is 0 after success.
        trilha.CR_Limpa("ana");
        Assert.Equal(0, trilha.CR_oRetorno);
        trilha.CR_MontaSet();
        Assert.Equal(new[] { "bia B1" }, Lidas(trilha));
    }

    [Fact]
    public void RecusaSemInicializarSemEmpresaOuSemUsuario()
    {
        // With no connection and no CR_Inicializa, recording is refused with code 1005.
        using (CRTrilhaAuditoria semInicializar = new CRTrilhaAuditoria { CR_iAuditAtiva = true })
        {
            Assert.False(semInicializar.CR_Registra("x"));
            Assert.Equal(1005, semInicializar.CR_oCodErro);
        }

        using CRTrilhaAuditoria trilha = Nova("");
        Assert.False(trilha.CR_Registra("x"));
        Assert.Equal((1004, ""), (trilha.CR_oCodErro, trilha.CR_oMsgErro));
        trilha.CR_MontaSet();
        Assert.Equal((2, 1004), (trilha.CR_oRetorno, trilha.CR_oCodErro));

        trilha.CR_aUserID = "ana";
        trilha.CR_aCodEmpresa = "";
        Assert.False(trilha.CR_Registra("x"));
        Assert.Equal(557, trilha.CR_oCodErro);
        trilha.CR_MontaSet();
        Assert.Equal((2, 557), (trilha.CR_oRetorno, trilha.CR_oCodErro));
    }

    [Fact]
    public void AuditoriaDesligadaNaoGravaMasGuardaOUsuario()
    {
        using CRTrilhaAuditoria trilha = Nova("");
        // With auditing off, CR_Registra still succeeds and keeps "bia" as the user, so the later
        // CR_MontaSet is not refused for an empty user, and it lists nothing.
        trilha.CR_iAuditAtiva = false;
        trilha.CR_aUserID = "bia";
        Assert.True(trilha.CR_Registra("x"));

        trilha.CR_MontaSet();
        Assert.Empty(Lidas(trilha));
    }

    [Fact]
    public void ErroDoBancoChegaAoChamador()
    {
        using CRTrilhaAuditoria trilha = Nova("ana", comTabela: false);
        Assert.False(trilha.CR_Registra("x"));
        Assert.NotEqual(0, trilha.CR_oCodErro);
        Assert.Contains("no such table", trilha.CR_oMsgErro);
        // The SQLite message reaches CR_oMsgErro, and the error is typed as crETCRAUDIT.
        Assert.Equal(crEnumTipoErro.crETCRAUDIT, trilha.CR_oTipoErro);

        trilha.CR_MontaSet();
        Assert.Equal(2, trilha.CR_oRetorno);
        Assert.Contains("no such table", trilha.CR_oMsgErro);

        // A listed entry that won't load is an error, not a read.
        trilha.CR_iConexao.Execute(Esquema, out _, -1);
        Assert.True(trilha.CR_Registra("x"));
        // Shifting audModulo by 40000 makes the listed entry fail to load, so CR_MontaSet returns
        // 2 with code 6.
        trilha.CR_iConexao.Execute("UPDATE SIS_TRILHA_EXECUCAO SET audModulo = audModulo + 40000", out _, -1);
        trilha.CR_MontaSet();
        Assert.Equal((2, 6), (trilha.CR_oRetorno, trilha.CR_oCodErro));
    }
}
