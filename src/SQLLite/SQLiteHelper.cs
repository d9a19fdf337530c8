/*
 * Wraps Dapper calls against a SQLite file at SQLLite\sqllitedb.db under the application's base
 * directory. Every public method opens a new connection, runs one operation and disposes the
 * connection before returning, so no connection or transaction is shared between calls.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;


namespace ZenviTo.SQLLite
{
    public class SQLiteHelper
    {

        private string _Connstring;
        public SQLiteHelper()
        {
            string _sqlDBPath = string.Format("{0}SQLLite\\{1}", AppDomain.CurrentDomain.BaseDirectory, "sqllitedb.db");
            _Connstring = string.Format("Data Source={0};Version=3;", _sqlDBPath);
        }

        ~SQLiteHelper()
        {
        }


        /// <summary>
        /// Dapper's Query buffers its results by default, so the rows are read before SQLExcute
        /// disposes the connection.
        /// </summary>
        public IEnumerable<T> Query<T>(string SqlText, object para = null)
        {

            return SQLExcute<IEnumerable<T>>((conn) =>
            {
                return conn.Query<T>(SqlText, para);
            });
        }

        /// <summary>
        /// GetList, Insert, Update and Delete are generic extensions on the connection that work
        /// from the type T; the pages call these with EquipmentTable.
        /// </summary>
        public IEnumerable<T> GetALL<T>()
        {
            using (IDbConnection conn = new SQLiteConnection(_Connstring))
            {
                conn.Open();
                return conn.GetList<T>();
            }
        }
        public int? Delete<T>(T model)
        {
            using (IDbConnection conn = new SQLiteConnection(_Connstring))
            {
                conn.Open();
                return conn.Delete<T>(model);
            }
        }
        public int? Update<T>(T model)
        {
            using (IDbConnection conn = new SQLiteConnection(_Connstring))
            {
                conn.Open();
                return conn.Update<T>(model);
            }
        }
        /// <summary>
        /// Callers treat the return value as the new row's key, converting it with ToInt32OrDefault
        /// and storing it as ID.
        /// </summary>
        public int? InsertObject<T>(T model)
        {
            using (IDbConnection conn = new SQLiteConnection(_Connstring))
            {
                conn.Open();
                return conn.Insert<T>(model);
            }
        }

        /// <summary>
        /// Returns the number of rows affected, as reported by Dapper's Execute.
        /// </summary>
        public int Excute(string SqlText, object para = null)
        {
            return SQLExcute<int>((conn) =>
            {
                return conn.Execute(SqlText, para);
            });
        }

        /// <summary>
        /// Shared by Query and Excute; the delegate runs while the connection is open, so its
        /// result must not depend on the connection after it returns.
        /// </summary>
        private T SQLExcute<T>(Func<IDbConnection, T> sqlExcutor)
        {
            using (IDbConnection conn = new SQLiteConnection(_Connstring))
            {
                conn.Open();
                return sqlExcutor(conn);
            }
        }

    }

}
