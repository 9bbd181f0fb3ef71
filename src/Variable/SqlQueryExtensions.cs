/*
 * Runs a raw SQL text command on a fresh PointDbContext's connection and turns each row into a T
 * through a caller-supplied map. The context, command and reader are disposed before the method
 * returns, so nothing outlives the call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Point.DAL.DataContext;

namespace Point.MVC6.Variable
{
    public static class SqlQueryExtensions
    {
        public static List<T> RawSqlQuery<T>(string query, Func<DbDataReader, T> map)
        {
            
            using var context = new PointDbContext();
            using var command = context.Database.GetDbConnection().CreateCommand();
            
                command.CommandText = query;
                command.CommandType = CommandType.Text;

                // The connection must be open before ExecuteReader is called.
                context.Database.OpenConnection();

                using (var result = command.ExecuteReader())
                {
                    var entities = new List<T>();

                    while (result.Read())
                    {
                        // The map is called once per row, while the reader is on that row, so it
                        // should copy out values and not hold on to the reader; no rows gives an
                        // empty list.
                        entities.Add(map(result));
                    }

                    return entities;
                }
            
        }
    }
}
