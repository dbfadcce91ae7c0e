/*
 * Inserts, deletes and lists rows of the SIS_TRILHA_EXECUCAO table through an ADODB connection
 * that the caller supplies via BD. Callers set the record or filter properties first, then call
 * Salva to insert, Exclui to delete, or MontaSet followed by repeated LeProximo to walk a filtered
 * recordset. Exclui and MontaSet build SQL with $[...] and @ markers, pass it to
 * CRAuditLib.oSql.CR_Traduz and execute the returned CR_SQLGerado. Reading a row copies its
 * columns into the same properties used as filters, so the filter values change as the cursor
 * moves. Exceptions do not escape except from LeProximo's MoveNext. Each operation reports through
 * Retorno (0 ok, 1 no row, 2 error) plus CodErro, MsgErro and TipoErro.
 */
using System;
using ADODB;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace NorroDex {
    internal partial class oTrilhaExecucao : IDisposable {
        /// <summary>
        /// Connection supplied by the caller through BD. It must be set before any operation, and
        /// this class never opens or closes it.
        /// </summary>
        private Connection mvarCn;
        /// <summary>
        /// Cursor opened by MontaSet; sMoveDados reads its current row.
        /// </summary>
        private Recordset mvarDset;
        private short mvarRetorno;
        private string mvarEsquema;
        private short mvarTipoBanco;
        private int mvarCodErro;
        private string mvarMsgErro;
        private CRLib80.crEnumTipoErro mvarTipoErro;
        /// <summary>
        /// Upper bound of the date range filter. It is write-only, and it is ignored unless
        /// DataExecucao is also a date.
        /// </summary>
        private object maudDataExecFinal;
        private string maudCodEmpresa;
        private string maudIdUsuario;
        public string EstacaoTrab {
            get {
                return maudEstacaoTrab;
            }

            set {
                maudEstacaoTrab = value;
            }
        }
        private string maudEstacaoTrab;
        public string CodEmpresa {
            get {
                return maudCodEmpresa;
            }

            set {
                maudCodEmpresa = value;
            }
        }
        /// <summary>
        /// Serves both as the start date of the filter and as the date of the current record. It is
        /// kept as object, so a non-date value is allowed until Salva converts it.
        /// </summary>
        private object maudDataExecucao;
        public object DataExecucao {
            get {
                return maudDataExecucao;
            }

            set {
                maudDataExecucao = value;
            }
        }
        public string IdUsuario {
            get {
                return maudIdUsuario;
            }

            set {
                maudIdUsuario = value;
            }
        }
        private string maudHora;
        public string Hora {
            get {
                return maudHora;
            }

            set {
                maudHora = value;
            }
        }
        private short maudModulo;
        public short Modulo {
            get {
                return maudModulo;
            }

            set {
                maudModulo = value;
            }
        }
        private string maudOperacao;
        public string Operacao {
            get {
                return maudOperacao;
            }

            set {
                maudOperacao = value;
            }
        }
        public object DataExecucaoFinal {
            set {
                maudDataExecFinal = value;
            }
        }

        public Connection BD {
            get {
                return mvarCn;
            }

            set {
                mvarCn = value;
            }
        }

        public short Retorno {
            get {
                return mvarRetorno;
            }
        }

        public short TipoBanco {
            set {
                mvarTipoBanco = value;
            }
        }

        public int CodErro {
            get {
                return mvarCodErro;
            }
        }

        public string MsgErro {
            get {
                return mvarMsgErro;
            }
        }

        public CRLib80.crEnumTipoErro TipoErro {
            get {
                return mvarTipoErro;
            }
        }

        public void Exclui() {
            Information.Err().Clear();
            try {
                string sSql = "DELETE FROM SIS_TRILHA_EXECUCAO";
                sSql = sSql + " WHERE (audCodEmpresa=$[" + maudCodEmpresa + "]";
                // Rows stored under company 000 are always matched along with the given company.
                sSql = sSql + " OR audCodEmpresa=$[000])";
                // An empty IdUsuario leaves the user unfiltered, so every user's rows match.
                if (Operators.CompareString(maudIdUsuario, "", false) != 0) {
                    sSql = sSql + " AND audIDUsuario=$[" + maudIdUsuario + "]";
                }
                if (VBLibrary.VB6Methods.IsDate6(maudDataExecucao)) {
                    if (VBLibrary.VB6Methods.IsDate6(maudDataExecFinal)) {
                        sSql = Conversions.ToString(Operators.ConcatenateObject(sSql, Operators.ConcatenateObject(" AND (audDataExecucao BETWEEN @", maudDataExecucao)));
                        sSql = Conversions.ToString(Operators.ConcatenateObject(sSql, Operators.ConcatenateObject(Operators.ConcatenateObject(" AND @", maudDataExecFinal), ")")));
                    } else {
                        // With no valid final date, the start date acts as a cutoff: everything on
                        // or before it matches.
                        sSql = Conversions.ToString(Operators.ConcatenateObject(sSql, Operators.ConcatenateObject(" AND audDataExecucao <= @", maudDataExecucao)));
                    }
                }
                CRSql80.CRSql oSql = CRAuditLib.oSql;
                // If translation fails, nothing is executed and the call reports code 1019 with
                // type crETSql.
                if (oSql.CR_Traduz(sSql, false)) {
                    object lRegistros = null;
                    // The records-affected count is discarded, so deleting zero rows still reports
                    // success.
                    mvarCn.Execute(oSql.CR_SQLGerado, out lRegistros, -1);
                } else {
                    mvarCodErro = 1019;
                    mvarMsgErro = oSql.CR_MsgErro;
                    mvarTipoErro = CRLib80.crEnumTipoErro.crETSql;
                    mvarRetorno = 2;
                    return;
                }
                mvarRetorno = 0;
            } catch (Exception e) {
                ProjectData.SetProjectError(e);
                mvarCodErro = Information.Err().Number;
                mvarMsgErro = Information.Err().Description;
                mvarTipoErro = CRLib80.crEnumTipoErro.crETCRAUDIT;
                mvarRetorno = 2;
                Information.Err().Clear();
            }
        }

        /// <summary>
        /// Inserts one row from the current property values through a parameterised command with ?
        /// placeholders. Unlike Exclui and MontaSet, it does not go through CR_Traduz.
        /// </summary>
        public void Salva() {
            Information.Err().Clear();
            try {
                Command oCmd = new Command();
                oCmd.ActiveConnection = mvarCn;
                oCmd.CommandText = "INSERT INTO SIS_TRILHA_EXECUCAO (audCodEmpresa, audIDUsuario, audEstacao, audDataExecucao, audHoraExecucao, audModulo, audOperacao) VALUES (?, ?, ?, ?, ?, ?, ?)";
                // The order of the values must match the column list above. Conversions.ToDate
                // throws when DataExecucao is not a date, which ends in Retorno 2.
                object oValores = new object[] { maudCodEmpresa, maudIdUsuario, maudEstacaoTrab, Conversions.ToDate(maudDataExecucao), maudHora, maudModulo, maudOperacao };
                object lRegistros = null;
                // The array is passed as the positional parameter values for the ? placeholders.
                oCmd.Execute(out lRegistros, ref oValores, -1);
                mvarRetorno = 0;
            } catch (Exception e) {
                ProjectData.SetProjectError(e);
                mvarCodErro = Information.Err().Number;
                mvarMsgErro = Information.Err().Description;
                mvarTipoErro = CRLib80.crEnumTipoErro.crETCRAUDIT;
                mvarRetorno = 2;
                Information.Err().Clear();
            }
        }

        /// <summary>
        /// Opens a recordset with the same filter as Exclui, then loads its first row into the
        /// properties. Retorno is 1 when nothing matches.
        /// </summary>
        public void MontaSet() {
            Information.Err().Clear();
            try {
                string sSql = "SELECT * FROM SIS_TRILHA_EXECUCAO";
                // The previous cursor is closed and cleared first, so after a failed translation
                // mvarDset stays null and LeProximo returns 1.
                if (mvarDset != null) {
                    mvarDset.Close();
                }
                mvarDset = null;
                sSql = sSql + " WHERE (audCodEmpresa=$[" + maudCodEmpresa + "]";
                sSql = sSql + " OR audCodEmpresa=$[000])";
                if (Operators.CompareString(maudIdUsuario, "", false) != 0) {
                    sSql = sSql + " AND audIDUsuario=$[" + maudIdUsuario + "]";
                }
                if (VBLibrary.VB6Methods.IsDate6(maudDataExecucao)) {
                    if (VBLibrary.VB6Methods.IsDate6(maudDataExecFinal)) {
                        sSql = Conversions.ToString(Operators.ConcatenateObject(sSql, Operators.ConcatenateObject(" AND (audDataExecucao BETWEEN @", maudDataExecucao)));
                        sSql = Conversions.ToString(Operators.ConcatenateObject(sSql, Operators.ConcatenateObject(Operators.ConcatenateObject(" AND @", maudDataExecFinal), ")")));
                    } else {
                        sSql = Conversions.ToString(Operators.ConcatenateObject(sSql, Operators.ConcatenateObject(" AND audDataExecucao <= @", maudDataExecucao)));
                    }
                }
                // Groups the rows by user, with the newest execution first within each user.
                sSql = sSql + " ORDER BY audIDUsuario ASC,audDataExecucao DESC,audHoraExecucao DESC";
                CRSql80.CRSql oSql = CRAuditLib.oSql;
                if (oSql.CR_Traduz(sSql, false)) {
                    object lRegistros = null;
                    mvarDset = mvarCn.Execute(oSql.CR_SQLGerado, out lRegistros, 0);
                } else {
                    mvarCodErro = 1019;
                    mvarMsgErro = oSql.CR_MsgErro;
                    mvarTipoErro = CRLib80.crEnumTipoErro.crETSql;
                    mvarRetorno = 2;
                    return;
                }
                // EOF straight after opening means no row matched. The properties keep the filter
                // values in that case.
                if (mvarDset.EOF) {
                    mvarRetorno = 1;
                    return;
                }
                // From here on, CodEmpresa, IdUsuario and the other properties hold the first row
                // instead of the filter.
                sMoveDados();
            } catch (Exception e) {
                ProjectData.SetProjectError(e);
                mvarCodErro = Information.Err().Number;
                mvarMsgErro = Information.Err().Description;
                mvarTipoErro = CRLib80.crEnumTipoErro.crETCRAUDIT;
                mvarRetorno = 2;
                Information.Err().Clear();
            }
        }

        /// <summary>
        /// Advances the cursor, then loads the new row; Retorno 1 marks the end. MoveNext sits
        /// outside any try block, so an error it raises reaches the caller instead of being stored
        /// in Retorno.
        /// </summary>
        public void LeProximo() {
            if (mvarDset != null) {
                mvarDset.MoveNext();
            }
            sMoveDados();
        }

        /// <summary>
        /// Copies the current row into the properties. Retorno is 1 when there is no recordset or
        /// the cursor is at EOF, 0 after a successful copy, and 2 if a column cannot be converted.
        /// </summary>
        private void sMoveDados() {
            Information.Err().Clear();
            try {
                if (mvarDset == null) {
                    mvarRetorno = 1;
                    return;
                }
                if (mvarDset.EOF) {
                    mvarRetorno = 1;
                    return;
                }
                maudCodEmpresa = Conversions.ToString(mvarDset.Fields["audCodEmpresa"].Value);
                maudIdUsuario = Conversions.ToString(mvarDset.Fields["audIdUsuario"].Value);
                // Concatenating with "" turns a null column into an empty string. Estacao and
                // Operacao therefore accept nulls, while the columns read with a direct conversion
                // would fail on null.
                maudEstacaoTrab = Conversions.ToString(Operators.ConcatenateObject("", mvarDset.Fields["audEstacao"].Value));
                // The provider's value is stored unconverted, so DataExecucao returns whatever
                // type the recordset supplies.
                maudDataExecucao = mvarDset.Fields["audDataExecucao"].Value;
                maudHora = Conversions.ToString(mvarDset.Fields["audHoraExecucao"].Value);
                // Fails with Retorno 2 when the column is null or outside the short range.
                maudModulo = Conversions.ToShort(mvarDset.Fields["audModulo"].Value);
                maudOperacao = Conversions.ToString(Operators.ConcatenateObject("", mvarDset.Fields["audOperacao"].Value));
                mvarRetorno = 0;
            } catch (Exception e) {
                ProjectData.SetProjectError(e);
                mvarCodErro = Information.Err().Number;
                mvarMsgErro = Information.Err().Description;
                mvarTipoErro = CRLib80.crEnumTipoErro.crETCRAUDIT;
                mvarRetorno = 2;
                Information.Err().Clear();
            }
        }

        private void Class_Initialize_VB6() {
        }

        /// <summary>
        /// Only drops the references. Neither the recordset nor the connection is closed here.
        /// </summary>
        private void Class_Terminate_VB6() {
            mvarDset = null;
            mvarCn = null;
        }


        /// <summary>
        /// String properties start empty so that an unset IdUsuario means all users. Both date
        /// properties start null.
        /// </summary>
        public oTrilhaExecucao() {
            mvarCn = null;
            mvarDset = null;
            mvarEsquema = "";
            mvarMsgErro = "";
            maudCodEmpresa = "";
            maudIdUsuario = "";
            maudEstacaoTrab = "";
            maudHora = "";
            maudOperacao = "";
            Class_Initialize_VB6();
        }

        /// <summary>
        /// Disposing only releases the references held in mvarCn and mvarDset.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            Class_Terminate_VB6();
        }
    }
}
