/*
 * Shared static state: a CRBiblioteca, the CRSql translator that oTrilhaExecucao uses, an
 * oTrilhaExecucao and I_idCustom.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace NorroDex
{
    [StandardModule]
    internal sealed class CRAuditLib
    {
        public static CRLib80.CRBiblioteca oLib;
        public static CRSql80.CRSql oSql;
        public static oTrilhaExecucao oTrExec;
        public static string I_idCustom;
    }
}
