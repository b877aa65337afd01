/*
 * Two record types, each mapped to a table for LINQ to SQL and sent as a data contract; the Order
 * values fix the order of their elements in serialized XML. PermissionDescription gives a Name to
 * a permission number, and EnumDescription pairs a ClassName and a short Value with a Description.
 */
namespace solbeBex.Service.Security
{
    using System.Data.Linq.Mapping;
    using System.Runtime.Serialization;

    [Table(Name="dbo.PermissionDescription")]
    [DataContract]
    public class PermissionDescription
    {
        [DataMember(Order = 1)]
        [Column(DbType="Int NOT NULL", IsPrimaryKey=true)]
        public int Permission { get; set; }

        [DataMember(Order = 2)]
        [Column(DbType="NVarChar(250) NOT NULL", CanBeNull=false)]
        public string Name { get; set; }
    }

    [Table(Name="dbo.EnumDescription")]
    [DataContract]
    public class EnumDescription
    {
        /// <summary>
        /// The database sets id on insert.
        /// </summary>
        [DataMember(Order = 1)]
        [Column(DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, IsDbGenerated=true)]
        public System.Guid id { get; set; }

        [DataMember(Order = 2)]
        [Column(DbType="NVarChar(250) NOT NULL", CanBeNull=false)]
        public string ClassName { get; set; }

        [DataMember(Order = 3)]
        [Column(DbType="SmallInt NOT NULL")]
        public short Value { get; set; }

        [DataMember(Order = 4)]
        [Column(DbType="NVarChar(250) NOT NULL", CanBeNull=false)]
        public string Description { get; set; }
    }
}
