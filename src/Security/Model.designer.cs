using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
#pragma warning disable 1591

namespace solbeBex.Service.Security
{
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Server;
    using solbeBex.Service.Workflow.Linq;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Role")]
	[DataContract]
	public class Role : solbeBex.Service.Data.BaseData, INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private System.Guid _id;

		private string _Name;

		private EntitySet<Permission> _Permissions;

		private EntitySet<RoleInherit> _RoleInherits;

		private EntitySet<RoleInherit> _RoleInherits1;

		private EntitySet<User> _Users;

		private bool serializing;

        [DataMember]
	    public PermissionDescription[] PermissionCash { get; set; }
        [DataMember]
	    public Role [] BaseRoles { get; set; }
        public void BeforeSending(SecurityDatabaseDataContext db)
        {

            var cash = new List<PermissionDescription>(Permissions.Count);
            cash.AddRange(Permissions.Select(permission => db.PermissionDescriptions.GetOne(permission.PermissionNumber,"Permission")));
            PermissionCash = cash.ToArray();
            var baseRolesCach = new List<Role>(RoleInherits1.Count);
            baseRolesCach.AddRange(RoleInherits1.Select(baseRole => baseRole.ParentRole));
            BaseRoles = baseRolesCach.ToArray();

        }

		public Role()
		{
			this.Initialize();
		}

 

		[global::System.Runtime.Serialization.DataMemberAttribute(Order = 1)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, IsDbGenerated=true)]
		public System.Guid id
		{
			get
			{
				return this._id;
			}
			set
			{
				if ((this._id != value))
				{
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("id");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order = 2)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="Text NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_Permission", Storage="_Permissions", ThisKey="id", OtherKey="RoleId")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order = 3, EmitDefaultValue=false)]
		public EntitySet<Permission> Permissions
		{
			get
			{
                if (serializing && !_Permissions.HasLoadedOrAssignedValues) return null;
				return this._Permissions;
			}
			set
			{
				this._Permissions.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_RoleInherit", Storage="_RoleInherits", ThisKey="id", OtherKey="ParentRoleId")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order = 4, EmitDefaultValue=false)]
		public EntitySet<RoleInherit> RoleInherits
		{
			get
			{
                if (serializing && !_RoleInherits.HasLoadedOrAssignedValues) return null;
				return this._RoleInherits;
			}
			set
			{
				this._RoleInherits.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_RoleInherit1", Storage="_RoleInherits1", ThisKey="id", OtherKey="ChildRoleId")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order = 5, EmitDefaultValue=false)]
		public EntitySet<RoleInherit> RoleInherits1
		{
			get
			{
                if (serializing && !_RoleInherits1.HasLoadedOrAssignedValues) return null;
				return this._RoleInherits1;
			}
			set
			{
				this._RoleInherits1.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_User", Storage="_Users", ThisKey="id", OtherKey="RoleId")]
		[global::System.Runtime.Serialization.DataMemberAttribute(Order = 6, EmitDefaultValue=false)]
		public EntitySet<User> Users
		{
			get
			{
                if (serializing && !_Users.HasLoadedOrAssignedValues) return null;
				return this._Users;
			}
			set
			{
				this._Users.Assign(value);
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			PropertyChangingEventHandler handler = this.PropertyChanging;

			if ((handler != null))
			{
				handler(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;

			if ((handler != null))
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		private void attach_Permissions(Permission entity)
		{
			this.SendPropertyChanging();
			entity.Role = this;
		}
		
		private void detach_Permissions(Permission entity)
		{
			this.SendPropertyChanging();
			entity.Role = null;
		}
		
		private void attach_RoleInherits(RoleInherit entity)
		{
			this.SendPropertyChanging();
			entity.ParentRole = this;
		}
		
		private void detach_RoleInherits(RoleInherit entity)
		{
			this.SendPropertyChanging();
			entity.ParentRole = null;
		}
		
		private void attach_RoleInherits1(RoleInherit entity)
		{
			this.SendPropertyChanging();
			entity.ChildRole = this;
		}
		
		private void detach_RoleInherits1(RoleInherit entity)
		{
			this.SendPropertyChanging();
			entity.ChildRole = null;
		}
		
		private void attach_Users(User entity)
		{
			this.SendPropertyChanging();
			entity.Role = this;
		}
		
		private void detach_Users(User entity)
		{
			this.SendPropertyChanging();
			entity.Role = null;
		}
		private void Initialize() {
			this._Permissions = new EntitySet<Permission>(new Action<Permission>(this.attach_Permissions), new Action<Permission>(this.detach_Permissions));
			this._RoleInherits = new EntitySet<RoleInherit>(new Action<RoleInherit>(this.attach_RoleInherits), new Action<RoleInherit>(this.detach_RoleInherits));
			this._RoleInherits1 = new EntitySet<RoleInherit>(new Action<RoleInherit>(this.attach_RoleInherits1), new Action<RoleInherit>(this.detach_RoleInherits1));
			this._Users = new EntitySet<User>(new Action<User>(this.attach_Users), new Action<User>(this.detach_Users));
		}

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Runtime.Serialization.OnDeserializingAttribute]
        public void OnDeserializing(StreamingContext context) {
            Initialize();
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Runtime.Serialization.OnSerializingAttribute]
        public void OnSerializing(StreamingContext context) {
            serializing = true;
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Runtime.Serialization.OnSerializedAttribute]
        public void OnSerialized(StreamingContext context) {
            serializing = false;
        }
	}

    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name="jDatabase")]
	public class SecurityDatabaseDataContext : System.Data.Linq.DataContext
	{
		
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
		#region Constructors
		public SecurityDatabaseDataContext() : 
				base(global::solbeBex.Service.Properties.Settings.Default.jDatabaseConnectionString1, mappingSource)
		{
		}
		
		public SecurityDatabaseDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		public SecurityDatabaseDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		public SecurityDatabaseDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public SecurityDatabaseDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		#endregion
		

		
		public System.Data.Linq.Table<Permission> Permissions
		{
			get
			{
				return this.GetTable<Permission>();
			}
		}
		
		public System.Data.Linq.Table<Role> Roles
		{
			get
			{
				return this.GetTable<Role>();
			}
		}
		
		public System.Data.Linq.Table<RoleInherit> RoleInherits
		{
			get
			{
				return this.GetTable<RoleInherit>();
			}
		}
		
		public System.Data.Linq.Table<PermissionDescription> PermissionDescriptions
		{
			get
			{
				return this.GetTable<PermissionDescription>();
			}
		}
		
		public System.Data.Linq.Table<EnumDescription> EnumDescriptions
		{
			get
			{
				return this.GetTable<EnumDescription>();
			}
		}
		
		public System.Data.Linq.Table<User> Users
		{
			get
			{
				return this.GetTable<User>();
			}
		}
	}
}
#pragma warning restore 1591
