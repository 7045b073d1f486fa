/*
 * Gives DbGate Npgsql's provider factory, so ReadModel builds Npgsql connections and builders,
 * under the name PostgreSQL.
 */
using System.Data.Common;
using Npgsql;

namespace Korzh.EasyQuery.DataGates
{
    public class PostgreSqlGate : DbGate
    {
        public override string GetName()
        {
            return "PostgreSQL";
        }

        protected override DbProviderFactory Factory
        {
            get { return NpgsqlFactory.Instance; }
        }
    }
}
