/*
 * Maps one row of dbo.Permission for LINQ to SQL and for data-contract serialization. The row
 * holds a database-generated key, a permission number stored in the Permission column, and the key
 * of the owning role, with a lazily held Role reference beside it. Each setter compares the new
 * value first, and only on a real change raises PropertyChanging before the write and
 * PropertyChanged after it, which lets a DataContext track edits. The Role setter keeps both ends
 * of the link in step: it moves this object between the old and new role's Permissions collections
 * and copies the role's id into RoleId.
 */
namespace solbeBex.Service.Security
{
    using System;
    using System.ComponentModel;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Runtime.Serialization;

    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Permission")]
    [DataContract]
    public class Permission : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared argument object with an empty property name is passed for every
        /// PropertyChanging event, so handlers learn that something is changing but not which
        /// property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        
        private System.Guid _id;
        
        private int _PermissionNumber;
        
        private System.Guid _RoleId;
        
        /// <summary>
        /// Holds the associated Role. HasLoadedOrAssignedValue turns true once a role has been
        /// loaded or assigned, and from then on RoleId is locked.
        /// </summary>
        private EntityRef<Role> _Role;

        
        public Permission()
        {
            this.Initialize();
        }
        
        /// <summary>
        /// Marked IsDbGenerated, so the database supplies this key on insert.
        /// </summary>
        [DataMember(Order = 1)]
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
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="Permission", Storage="_PermissionNumber", DbType="Int NOT NULL")]
        [DataMember(Order = 2)]
        public int PermissionNumber
        {
            get
            {
                return this._PermissionNumber;
            }
            set
            {
                if ((this._PermissionNumber != value))
                {
                    this.SendPropertyChanging();
                    this._PermissionNumber = value;
                    this.SendPropertyChanged("PermissionNumber");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RoleId", DbType="UniqueIdentifier NOT NULL")]
        [DataMember(Order = 3)]
        public System.Guid RoleId
        {
            get
            {
                return this._RoleId;
            }
            set
            {
                if ((this._RoleId != value))
                {
                    // After the Role reference has been loaded or set, the key may change only
                    // through the Role property. Writing RoleId directly throws, so the key and
                    // the reference cannot disagree.
                    if (this._Role.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._RoleId = value;
                    this.SendPropertyChanged("RoleId");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_Permission", Storage="_Role", ThisKey="RoleId", OtherKey="id", IsForeignKey=true)]
        public Role Role
        {
            get
            {
                return this._Role.Entity;
            }
            set
            {
                Role previousValue = this._Role.Entity;
                // The body also runs while the reference is still untouched, even if the new value
                // equals the current one, so assigning null the first time still marks the
                // reference as assigned.
                if (((previousValue != value) 
                            || (this._Role.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the old role's collection is updated. If
                        // that update calls back into this setter, it finds no previous role and
                        // stops.
                        this._Role.Entity = null;
                        previousValue.Permissions.Remove(this);
                    }
                    this._Role.Entity = value;
                    if ((value != null))
                    {
                        value.Permissions.Add(this);
                        // The key is written to the field, not through RoleId, because that setter
                        // would throw now that the reference holds a value.
                        this._RoleId = value.id;
                    }
                    else
                    {
                        // Detaching from any role leaves RoleId as Guid.Empty, not the old key.
                        this._RoleId = default(System.Guid);
                    }
                    this.SendPropertyChanged("Role");
                }
            }
        }
        
        public event PropertyChangingEventHandler PropertyChanging;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        private void Initialize()
        {
            this._Role = default(EntityRef<Role>);
        }
        
        /// <summary>
        /// DataContractSerializer creates the object without running the constructor, so the
        /// EntityRef is reset here before members are filled in.
        /// </summary>
        [global::System.Runtime.Serialization.OnDeserializingAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnDeserializing(StreamingContext context)
        {
            this.Initialize();
        }
    }
}
