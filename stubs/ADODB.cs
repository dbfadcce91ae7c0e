// Stand-in for ADODB (ActiveX Data Objects): the Connection, Command and Recordset members
// that CRAudit77 and its callers use, handing the real work on to Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace ADODB {
    public class Connection {
        internal SqliteConnection Sqlite;

        public void Open(string ConnectionString) {
            Sqlite = new SqliteConnection(ConnectionString);
            Sqlite.Open();
        }

        public void Close() {
            Sqlite.Close();
        }

        /// <summary>
        /// Options is ignored here; in ADO it tells how CommandText is to be evaluated.
        /// </summary>
        public Recordset Execute(string CommandText, out object RecordsAffected, int Options) {
            using SqliteCommand oCmd = Sqlite.CreateCommand();
            oCmd.CommandText = CommandText;
            return new Recordset(oCmd, out RecordsAffected);
        }
    }

    // Runs CommandText with its "?" markers (outside quotes) bound, in order, to the values of the Parameters array.
    public class Command {
        public Connection ActiveConnection { get; set; }
        public string CommandText { get; set; }

        public Recordset Execute(out object RecordsAffected, ref object Parameters, int Options) {
            using SqliteCommand oCmd = ActiveConnection.Sqlite.CreateCommand();
            int nMarca = 0;
            oCmd.CommandText = Regex.Replace(CommandText, @"'[^']*'|\?", m => m.Value == "?" ? "?" + ++nMarca : m.Value);
            object[] oValores = (object[])Parameters;
            for (int i = 0; i < oValores.Length; i++) {
                oCmd.Parameters.AddWithValue("?" + (i + 1), oValores[i] ?? DBNull.Value);
            }
            return new Recordset(oCmd, out RecordsAffected);
        }
    }

    // Holds all the rows a command returned; NULL reads as DBNull.Value and a DATE column as a date.
    public class Recordset {
        private readonly Dictionary<string, int> mColunas = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<object[]> mLinhas = new();
        private int mPosicao;

        internal Recordset(SqliteCommand oCmd, out object RecordsAffected) {
            using SqliteDataReader oLeitor = oCmd.ExecuteReader();
            for (int i = 0; i < oLeitor.FieldCount; i++) {
                mColunas[oLeitor.GetName(i)] = i;
            }
            while (oLeitor.Read()) {
                object[] oLinha = new object[oLeitor.FieldCount];
                for (int i = 0; i < oLinha.Length; i++) {
                    bool bData = string.Equals(oLeitor.GetDataTypeName(i), "DATE", StringComparison.OrdinalIgnoreCase);
                    oLinha[i] = oLeitor.IsDBNull(i) ? DBNull.Value : bData ? oLeitor.GetDateTime(i) : oLeitor.GetValue(i);
                }
                mLinhas.Add(oLinha);
            }
            RecordsAffected = oLeitor.RecordsAffected;
            Fields = new Fields(this);
        }

        public bool EOF => mPosicao >= mLinhas.Count;

        public Fields Fields { get; }

        public void MoveNext() {
            mPosicao++;
        }

        /// <summary>
        /// Close only empties the rows, so EOF then reads true and the object stays usable, whereas
        /// ADO raises an error when a closed Recordset is used.
        /// </summary>
        public void Close() {
            mLinhas.Clear();
        }

        internal object Valor(string Nome) => mLinhas[mPosicao][mColunas[Nome]];
    }

    public class Fields {
        private readonly Recordset mRecordset;

        internal Fields(Recordset oRecordset) {
            mRecordset = oRecordset;
        }

        public Field this[string Name] => new Field(mRecordset.Valor(Name));
    }

    public class Field {
        internal Field(object oValor) {
            Value = oValor;
        }

        public object Value { get; }
    }
}
