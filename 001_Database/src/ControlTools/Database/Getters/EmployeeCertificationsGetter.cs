/*
 * Reads employee-to-certification links from the EmployeeCertifications table as WcfIdRelation
 * pairs, with Id1 the employee and Id2 the certification. The pair is the key, and two filter
 * methods return all links of one employee or of one certification.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using ToolControl.Database;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Getter for Employee Certifications
    /// </summary>
    public class EmployeeCertificationsGetter : AbstractGetter<WcfIdRelation, WcfIdRelation>
    {
        public override string Table { get; } = "EmployeeCertifications";
        protected override string LocalAlias { get; } = "ec";
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "EmployeeId", "CertificationId"
        };

        public EmployeeCertificationsGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        /// <summary>
        /// Composite key of the employee and certification columns, each prefixed with this
        /// getter's alias.
        /// </summary>
        internal override string PrimaryKey => Alias + "_EmployeeId, " + Alias + "_CertificationId";

        /// <summary>
        /// A null key falls back to 0 for both ids, which matches rows only if ids of 0 exist.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(WcfIdRelation key)
        {
            return new List<Tuple<string, DbParameter>>()
            {
                new Tuple<string, DbParameter>(Alias + ".EmployeeId = @employeeId", DalFactory.GetDbParameter("@employeeId", System.Data.SqlDbType.Int, key?.Id1 ?? 0)),
                new Tuple<string, DbParameter>(Alias + ".CertificationId = @certificationId", DalFactory.GetDbParameter("@certificationId", System.Data.SqlDbType.Int, key?.Id2 ?? 0))
            };
        }

        public List<WcfIdRelation> FilterByEmployeeId(int includedEmployeeId)
        {
            // The placeholder @employeeId in this filter must match the parameter name bound
            // below.
            var filters = new List<string>() { Alias + ".EmployeeId = @employeeId" };

            var parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@employeeId", System.Data.SqlDbType.Int, includedEmployeeId)
            };

            var dbQuery = GetDbQuery(filters);

            return Get(dbQuery, parameters);
        }

        public List<WcfIdRelation> FilterByCertificationId(int includedCertificationId)
        {
            var filters = new List<string>() { Alias + ".CertificationId = @certificationId" };

            var parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@certificationId", System.Data.SqlDbType.Int, includedCertificationId)
            };

            var dbQuery = GetDbQuery(filters);

            return Get(dbQuery, parameters);
        }

        public override WcfIdRelation ExtractFromDataReader(DbDataReader dr)
        {
            // A null employee id means there is no link row, so null is returned; CertificationId
            // is then read as non-null.
            int? employeeId = ReadNullableInt(dr, "EmployeeId");
            if (!employeeId.HasValue)
                return null;

            var wcf = new WcfIdRelation
            {
                Id1 = employeeId.Value,
                Id2 = ReadInt(dr, "CertificationId")
            };

            return wcf;
        }
    }
}
