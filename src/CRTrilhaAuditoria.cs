/*
 * Records, lists and deletes audit-trail entries through one trail object held in CRAuditLib.
 * Callers set the connection, database class and audit flag, then call CR_Inicializa, then set
 * company, user, computer and module before calling CR_Registra. For reading, CR_MontaSet opens a
 * set filtered by user and date range and CR_LeProximo moves through it; each copies the current
 * entry into the CR_o* getters when Retorno is 0, and copies the error fields when it is 2.
 * Timestamps come from the database server through BuscaDataHoraBanco. sData and sHora keep the
 * last stamp between calls, so operations marked "$$" can be stamped from it.
 */
using ADODB;
using CRLib80;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Runtime.InteropServices;
using VBLibrary;

namespace NorroDex
{
	[ProgId("CRAudit77.CRTrilhaAuditoria"), VB6ObjectAttribute("CRAudit77.CRTrilhaAuditoria")]
	public partial class CRTrilhaAuditoria : IDisposable
	{
		private bool mInicializado;
		private Connection mADOCnx;
		private short mClasseBD;
		private int mCodErro;
		private string mMsgErro;
		private crEnumTipoErro mTipoErro;
		private short mRetorno;
		private string mCodEmpresa;
		private string mUserID;
		private string mNomeComputador;
		private short mNroModulo;
		/// <summary>
		/// Holds the date exactly as the trail object returned it; CR_oDataExecucao converts it to
		/// text on each read.
		/// </summary>
		private object mDataExecucao;
		private string mHoraExecucao;
		private string mOperacao;
		private bool mAuditAtiva;
		private string mIdUsuario;
		/// <summary>
		/// sData and sHora are the last date and time stamped. CR_Registra's "$$" path advances
		/// them instead of reading the server again.
		/// </summary>
		private string sData;
		private string sHora;
		public string CR_aCodEmpresa
		{
			get
			{
				return this.mCodEmpresa;
			}
			set
			{
				this.mCodEmpresa = value;
			}
		}
		public string CR_aUserID
		{
			get
			{
				return this.mUserID;
			}
			set
			{
				// With auditing on, a value starting with "@@" is not stored as the user. It only
				// sets sData/sHora and the trail object's stamp from server time, or from the
				// local clock when the server read fails, and leaves mUserID unchanged.
				if (this.mAuditAtiva)
				{
					if (Operators.CompareString(Strings.Left(value, 2), "@@", false) == 0)
					{
						this.BuscaDataHoraBanco(ref this.sData, ref this.sHora);
						oTrilhaExecucao oTrilhaExecucao = CRAuditLib.oTrExec;
						// BuscaDataHoraBanco returns both strings empty on failure, so a valid
						// date and a nonempty time mean the server read worked.
						if (VB6Methods.IsDate6(this.sData) & Operators.CompareString(this.sHora, "", false) != 0)
						{
							oTrilhaExecucao.DataExecucao = VB6Methods.Format6(this.sData, "dd/mm/yyyy", 0, 0);
							oTrilhaExecucao.Hora = Strings.Left(VB6Methods.Format6(this.sHora, "hh:mm:ss", 0, 0), 8);
							this.sHora = oTrilhaExecucao.Hora;
						}
						else
						{
							// Fallback when the server read fails: the local date and time become
							// the running stamp.
							oTrilhaExecucao.DataExecucao = VB6Methods.Format6(DateAndTime.Today, "dd/mm/yyyy", 0, 0);
							this.sData = Conversions.ToString(oTrilhaExecucao.DataExecucao);
							oTrilhaExecucao.Hora = VB6Methods.Format6(DateAndTime.TimeOfDay, "hh:mm:ss", 0, 0);
							this.sHora = oTrilhaExecucao.Hora;
						}
						return;
					}
				}
				this.mUserID = value;
			}
		}
		public string CR_aNomeComputador
		{
			get
			{
				return this.mNomeComputador;
			}
			set
			{
				this.mNomeComputador = value;
			}
		}
		public string CR_oOperacaoExecutada
		{
			get
			{
				return this.mOperacao;
			}
		}
		public string CR_oIdUsuario
		{
			get
			{
				return this.mIdUsuario;
			}
		}
		public short CR_aNroModulo
		{
			get
			{
				return this.mNroModulo;
			}
			set
			{
				this.mNroModulo = value;
			}
		}
		public string CR_oDataExecucao
		{
			get
			{
				return Conversions.ToString(this.mDataExecucao);
			}
		}
		public string CR_oHoraExecucao
		{
			get
			{
				return this.mHoraExecucao;
			}
		}
		public Connection CR_iConexao
		{
			get
			{
				return this.mADOCnx;
			}
			set
			{
				this.mADOCnx = value;
			}
		}
		public short CR_iClasseBD
		{
			set
			{
				this.mClasseBD = value;
			}
		}
		public bool CR_iAuditAtiva
		{
			set
			{
				this.mAuditAtiva = value;
			}

		}
		public int CR_oCodErro
		{
			get
			{
				return this.mCodErro;
			}
		}
		public string CR_oMsgErro
		{
			get
			{
				return this.mMsgErro;
			}
		}
		public crEnumTipoErro CR_oTipoErro
		{
			get
			{
				return this.mTipoErro;
			}
		}
		public short CR_oRetorno
		{
			get
			{
				return this.mRetorno;
			}
		}
		/// <summary>
		/// Returns true without writing anything when auditing is off. When it is on, false means a
		/// precondition failed or the save returned nonzero, and mCodErro, mMsgErro and mTipoErro
		/// tell why.
		/// </summary>
		public bool CR_Registra(string pOperacao)
		{
			bool result;
			if (!this.mAuditAtiva)
			{
				result = true;
			}
			else
			{
				result = false;
				// Checks run in this order: initialization, then company, then user. Only the
				// first failure is reported, and nothing is saved.
				if (!this.mInicializado)
				{
					this.mCodErro = 1005;
					this.mMsgErro = "";
					this.mTipoErro = crEnumTipoErro.crETGlobal;
				}
				else if (Operators.CompareString(this.mCodEmpresa, "", false) == 0)
				{
					this.mCodErro = 557;
					this.mMsgErro = "Código da Empresa";
					this.mTipoErro = crEnumTipoErro.crETGlobal;
				}
				else if (Operators.CompareString(this.mUserID, "", false) == 0)
				{
					this.mCodErro = 1004;
					this.mMsgErro = "";
					this.mTipoErro = crEnumTipoErro.crETGlobal;
				}
				else
				{
					oTrilhaExecucao oTrilhaExecucao = CRAuditLib.oTrExec;
					oTrilhaExecucao.CodEmpresa = this.mCodEmpresa;
					// For "$$" operations the prefix is removed and the stamp becomes the previous
					// sHora plus one second, with no server read. Example: "10:15:30" becomes
					// "10:15:31". From "23:59:59" the time wraps to "00:00:00", so sData moves
					// forward one day and the time is set to "00:00:01".
					if (Operators.CompareString(Strings.Left(pOperacao, 2), "$$", false) == 0)
					{
						oTrilhaExecucao.Operacao = Strings.Mid(pOperacao, 3);
						this.sHora = Strings.Left(VB6Methods.Format6(this.sHora, "hh:mm:ss", 0, 0), 8);
						this.sHora = Conversions.ToString(VB6VariantMethods.DateAdd6("s", 1.0, this.sHora));
						this.sHora = VB6Methods.Format6(this.sHora, "hh:mm:ss", 0, 0);
						if (Operators.CompareString(Strings.Trim(this.sHora), "00:00:00", false) == 0)
						{
							this.sData = Conversions.ToString(VB6VariantMethods.DateAdd6("d", 1.0, this.sData));
							this.sHora = "00:00:01";
						}
					}
					else
					{
						oTrilhaExecucao.Operacao = pOperacao;
						// Any other operation gets a fresh server stamp, which also becomes the
						// base for the next "$$" entries.
						this.BuscaDataHoraBanco(ref this.sData, ref this.sHora);
					}
					oTrilhaExecucao.DataExecucao = VB6Methods.Format6(this.sData, "dd/mm/yyyy", 0, 0);
					oTrilhaExecucao.Hora = Strings.Left(VB6Methods.Format6(this.sHora, "hh:mm:ss", 0, 0), 8);
					oTrilhaExecucao.IdUsuario = this.mUserID;
					oTrilhaExecucao.EstacaoTrab = this.mNomeComputador;
					oTrilhaExecucao.Modulo = this.mNroModulo;
					oTrilhaExecucao.Salva();
					// Retorno 0 from Salva is the only success. Any other value copies the trail
					// object's error fields here.
					if (oTrilhaExecucao.Retorno == 0)
					{
						result = true;
					}
					else
					{
						this.mCodErro = oTrilhaExecucao.CodErro;
						this.mMsgErro = oTrilhaExecucao.MsgErro;
						this.mTipoErro = oTrilhaExecucao.TipoErro;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Unlike CR_Registra, this checks the user before the company and reports a failure
		/// through mRetorno = 2. pUserID only filters the set and is not the caller's own user.
		/// </summary>
		public void CR_MontaSet([Optional, DefaultParameterValue("")] string pUserID, [Optional, DefaultParameterValue("(Missing Value)\u000B\u000C")] object pDataI, [Optional, DefaultParameterValue("(Missing Value)\u000B\u000C")] object pDataF)
		{
			// Normalizes the optional dates before they are passed on as the range bounds.
			VB6VariantMethods.FixOptionalParameter6(ref pDataI, ref pDataF);
			if (Operators.CompareString(this.mUserID, "", false) == 0)
			{
				this.mCodErro = 1004;
				this.mMsgErro = "";
				this.mTipoErro = crEnumTipoErro.crETGlobal;
				this.mRetorno = 2;
				return;
			}
			if (Operators.CompareString(this.mCodEmpresa, "", false) == 0)
			{
				this.mCodErro = 557;
				this.mMsgErro = "";
				this.mTipoErro = crEnumTipoErro.crETGlobal;
				this.mRetorno = 2;
				return;
			}
			oTrilhaExecucao oTrilhaExecucao = CRAuditLib.oTrExec;
			oTrilhaExecucao.CodEmpresa = this.mCodEmpresa;
			oTrilhaExecucao.IdUsuario = pUserID;
			oTrilhaExecucao.DataExecucao = pDataI;
			oTrilhaExecucao.DataExecucaoFinal = pDataF;
			oTrilhaExecucao.MontaSet();
			// With 0 the current entry is copied into the CR_o* fields, and with 2 the error
			// fields are copied. Any other value changes neither, so the getters keep the previous
			// entry.
			this.mRetorno = oTrilhaExecucao.Retorno;
			if (this.mRetorno == 0)
			{
				this.mIdUsuario = oTrilhaExecucao.IdUsuario;
				this.mDataExecucao = oTrilhaExecucao.DataExecucao;
				this.mHoraExecucao = oTrilhaExecucao.Hora;
				this.mNroModulo = oTrilhaExecucao.Modulo;
				this.mNomeComputador = oTrilhaExecucao.EstacaoTrab;
				this.mOperacao = oTrilhaExecucao.Operacao;
			}
			else if (this.mRetorno == 2)
			{
				this.mCodErro = oTrilhaExecucao.CodErro;
				this.mMsgErro = oTrilhaExecucao.MsgErro;
				this.mTipoErro = oTrilhaExecucao.TipoErro;
			}
		}
		/// <summary>
		/// Moves through the set opened by CR_MontaSet, copying fields by the same Retorno rules as
		/// CR_MontaSet.
		/// </summary>
		public void CR_LeProximo()
		{
			oTrilhaExecucao oTrilhaExecucao = CRAuditLib.oTrExec;
			oTrilhaExecucao.LeProximo();
			this.mRetorno = oTrilhaExecucao.Retorno;
			if (this.mRetorno == 0)
			{
				this.mIdUsuario = oTrilhaExecucao.IdUsuario;
				this.mDataExecucao = oTrilhaExecucao.DataExecucao;
				this.mHoraExecucao = oTrilhaExecucao.Hora;
				this.mNroModulo = oTrilhaExecucao.Modulo;
				this.mNomeComputador = oTrilhaExecucao.EstacaoTrab;
				this.mOperacao = oTrilhaExecucao.Operacao;
			}
			else if (this.mRetorno == 2)
			{
				this.mCodErro = oTrilhaExecucao.CodErro;
				this.mMsgErro = oTrilhaExecucao.MsgErro;
				this.mTipoErro = oTrilhaExecucao.TipoErro;
			}
		}
		/// <summary>
		/// Sends the same filters as CR_MontaSet to Exclui, but checks neither company nor user
		/// first. Only errors (Retorno 2) are copied back.
		/// </summary>
		public void CR_Limpa([Optional, DefaultParameterValue("")] string pUserID, [Optional, DefaultParameterValue("(Missing Value)\u000B\u000C")] object pDataI, [Optional, DefaultParameterValue("(Missing Value)\u000B\u000C")] object pDataF)
		{
			VB6VariantMethods.FixOptionalParameter6(ref pDataI, ref pDataF);
			oTrilhaExecucao oTrilhaExecucao = CRAuditLib.oTrExec;
			oTrilhaExecucao.CodEmpresa = this.mCodEmpresa;
			oTrilhaExecucao.IdUsuario = pUserID;
			oTrilhaExecucao.DataExecucao = pDataI;
			oTrilhaExecucao.DataExecucaoFinal = pDataF;
			oTrilhaExecucao.Exclui();
			this.mRetorno = oTrilhaExecucao.Retorno;
			if (this.mRetorno == 2)
			{
				this.mCodErro = oTrilhaExecucao.CodErro;
				this.mMsgErro = oTrilhaExecucao.MsgErro;
				this.mTipoErro = oTrilhaExecucao.TipoErro;
			}
		}
		/// <summary>
		/// Hands the CR_i* settings on to the audit objects; call it after setting them.
		/// </summary>
		public void CR_Inicializa()
		{
			// Replaces the shared objects in CRAuditLib, so a second call drops the earlier trail
			// object and any set it had open. The connection is copied here, so a later
			// CR_iConexao change reaches BuscaDataHoraBanco but not the trail object until this
			// runs again.
			CRAuditLib.oSql = new CRSql80.CRSql();
			CRAuditLib.oTrExec = new oTrilhaExecucao();
			CRAuditLib.oTrExec.BD = this.mADOCnx;
			CRAuditLib.oTrExec.TipoBanco = this.mClasseBD;
			this.mInicializado = true;
		}
		/// <summary>
		/// Reads the database server's date and time; both come back empty when it cannot.
		/// </summary>
		private void BuscaDataHoraBanco(ref string pData, ref string pHora)
		{
			try
			{
				object lRegistros = null;
				// Any failure, such as no connection set, goes to the catch and yields empty
				// strings instead of an exception.
				object oAgora = this.mADOCnx.Execute("SELECT CURRENT_TIMESTAMP AS Agora", out lRegistros, 0).Fields["Agora"].Value;
				pData = VB6Methods.Format6(oAgora, "dd/mm/yyyy", 0, 0);
				pHora = VB6Methods.Format6(oAgora, "hh:mm:ss", 0, 0);
			}
			catch (Exception)
			{
				pData = "";
				pHora = "";
			}
		}
		private void Class_Initialize_VB6()
		{
			VisualBasic6_Support.EnsureVB6LibraryInitialization();
		}
		private void Class_Terminate_VB6()
		{
			// Disposes and clears the shared CRAuditLib objects, not only this instance's fields.
			// CR_Inicializa must run again before further use.
			if (CRAuditLib.oTrExec != null)
			{
				CRAuditLib.oTrExec.Dispose();
			}
			CRAuditLib.oTrExec = null;
			CRAuditLib.oSql = null;
			this.mADOCnx = null;
			this.mInicializado = false;
		}
		public CRTrilhaAuditoria()
		{
			this.mInicializado = false;
			// Class and module start at -1 until the caller sets them.
			this.mClasseBD = -1;
			this.mMsgErro = "";
			this.mCodEmpresa = "";
			this.mUserID = "";
			this.mNomeComputador = "";
			this.mNroModulo = -1;
			this.mHoraExecucao = "";
			this.mOperacao = "";
			this.mIdUsuario = "";
			this.sData = "";
			this.sHora = "";
			this.Class_Initialize_VB6();
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The disposing flag is ignored; both paths run the same teardown.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			this.Class_Terminate_VB6();
		}
	}
}
