// Stand-in for the Dapper.SimpleCRUD package (not served here): GetList, Insert, Update and Delete
// over Dapper. The table is the class name, the key the [Key] property or else ID, and every value
// goes in as a parameter. Insert returns the new key the way SQLite reports it.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Dapper
{
    public static class SimpleCRUD
    {
        private static PropertyInfo[] Columns(Type type)
        {
            return type.GetProperties().Where(p => p.CanRead && p.CanWrite).ToArray();
        }

        private static PropertyInfo Key(Type type)
        {
            var props = Columns(type);
            return props.FirstOrDefault(p => p.GetCustomAttributes(typeof(KeyAttribute), true).Any())
                ?? props.First(p => string.Equals(p.Name, "ID", StringComparison.OrdinalIgnoreCase));
        }

        public static IEnumerable<T> GetList<T>(this IDbConnection connection)
        {
            return connection.Query<T>($"Select * From {typeof(T).Name}");
        }

        public static int? Insert<T>(this IDbConnection connection, T entityToInsert)
        {
            var key = Key(typeof(T));
            var cols = Columns(typeof(T)).Where(p => p != key).Select(p => p.Name).ToList();
            string sql = $"Insert Into {typeof(T).Name} ({string.Join(",", cols)}) Values ({string.Join(",", cols.Select(c => "@" + c))}); Select last_insert_rowid()";
            return connection.ExecuteScalar<int>(sql, entityToInsert);
        }

        public static int Update<T>(this IDbConnection connection, T entityToUpdate)
        {
            var key = Key(typeof(T));
            var sets = Columns(typeof(T)).Where(p => p != key).Select(p => $"{p.Name}=@{p.Name}");
            return connection.Execute($"Update {typeof(T).Name} Set {string.Join(",", sets)} Where {key.Name}=@{key.Name}", entityToUpdate);
        }

        public static int Delete<T>(this IDbConnection connection, T entityToDelete)
        {
            var key = Key(typeof(T));
            return connection.Execute($"Delete From {typeof(T).Name} Where {key.Name}=@{key.Name}", entityToDelete);
        }
    }
}
