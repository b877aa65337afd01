/*
 * Maps one row of dbo.RoleInherit, which links a parent role to a child role, for LINQ to SQL and
 * data-contract serialization. ParentRoleId and ChildRoleId are both foreign keys to Role.id, and
 * each is paired with an EntityRef that holds the loaded Role object. Setters raise
 * PropertyChanging before and PropertyChanged after a real change, so a DataContext can track it.
 * Assigning ParentRole moves this link between roles' RoleInherits collections, and assigning
 * ChildRole moves it between RoleInherits1 collections. Each time, the role's id is copied into
 * the matching key field.
 */
namespace solbeBex.Service.Security
{
    using System;
    using System.ComponentModel;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Runtime.Serialization;

    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.RoleInherit")]
    [DataContract]
    public class RoleInherit : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances. PropertyChanging is raised with an empty property name, so
        /// listeners cannot tell which member is about to change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        
        private System.Guid _id;
        
        private System.Guid _ParentRoleId;
        
        private System.Guid _ChildRoleId;
        
        /// <summary>
        /// Parent and child are kept in separate references because both point at the Role table.
        /// The same role can sit on the parent side of one link and the child side of another.
        /// </summary>
        private EntityRef<Role> _ParentRole;
        
        private EntityRef<Role> _ChildRole;

        
        public RoleInherit()
        {
            this.Initialize();
        }

        /// <summary>
        /// IsDbGenerated means the database fills this key on insert.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, IsDbGenerated=true)]
        [DataMember(Order = 1)]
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
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ParentRoleId", DbType="UniqueIdentifier NOT NULL")]
        [DataMember(Order = 2)]
        public System.Guid ParentRoleId
        {
            get
            {
                return this._ParentRoleId;
            }
            set
            {
                if ((this._ParentRoleId != value))
                {
                    // Once ParentRole has been loaded or assigned, this key can be changed only
                    // through ParentRole. A direct write throws
                    // ForeignKeyReferenceAlreadyHasValueException.
                    if (this._ParentRole.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ParentRoleId = value;
                    this.SendPropertyChanged("ParentRoleId");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ChildRoleId", DbType="UniqueIdentifier NOT NULL")]
        [DataMember(Order = 3)]
        public System.Guid ChildRoleId
        {
            get
            {
                return this._ChildRoleId;
            }
            set
            {
                if ((this._ChildRoleId != value))
                {
                    // The child side follows the same rule: a loaded or assigned ChildRole
                    // reference locks ChildRoleId.
                    if (this._ChildRole.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ChildRoleId = value;
                    this.SendPropertyChanged("ChildRoleId");
                }
            }
        }
        
        /// <summary>
        /// The parent association updates a role's RoleInherits and the child association updates
        /// RoleInherits1, so a role's links as parent and as child stay in separate collections.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_RoleInherit", Storage="_ParentRole", ThisKey="ParentRoleId", OtherKey="id", IsForeignKey=true)]
        public Role ParentRole
        {
            get
            {
                return this._ParentRole.Entity;
            }
            set
            {
                Role previousValue = this._ParentRole.Entity;
                // The body runs on a real change, or on the first assignment even of the same
                // value, so the reference becomes marked as assigned.
                if (((previousValue != value) 
                            || (this._ParentRole.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the old parent's RoleInherits is
                        // updated. A call back into this setter from that update then sees no
                        // previous role and does nothing.
                        this._ParentRole.Entity = null;
                        previousValue.RoleInherits.Remove(this);
                    }
                    this._ParentRole.Entity = value;
                    if ((value != null))
                    {
                        value.RoleInherits.Add(this);
                        // The key is written to the field directly because the ParentRoleId setter
                        // would throw now. Assigning a role with id G sets ParentRoleId to G, but
                        // only a ParentRole change event is raised.
                        this._ParentRoleId = value.id;
                    }
                    else
                    {
                        // Removing the parent leaves ParentRoleId as Guid.Empty.
                        this._ParentRoleId = default(System.Guid);
                    }
                    this.SendPropertyChanged("ParentRole");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_RoleInherit1", Storage="_ChildRole", ThisKey="ChildRoleId", OtherKey="id", IsForeignKey=true)]
        public Role ChildRole
        {
            get
            {
                return this._ChildRole.Entity;
            }
            set
            {
                Role previousValue = this._ChildRole.Entity;
                if (((previousValue != value) 
                            || (this._ChildRole.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // Cleared first for the same reason as on the parent side: any re-entry
                        // from the RoleInherits1 update finds no previous child and stops.
                        this._ChildRole.Entity = null;
                        previousValue.RoleInherits1.Remove(this);
                    }
                    this._ChildRole.Entity = value;
                    if ((value != null))
                    {
                        value.RoleInherits1.Add(this);
                        // Set on the field, bypassing the ChildRoleId setter and its lock check.
                        this._ChildRoleId = value.id;
                    }
                    else
                    {
                        this._ChildRoleId = default(System.Guid);
                    }
                    this.SendPropertyChanged("ChildRole");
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
            // Both references start empty, so neither key is locked until a role is loaded or
            // assigned.
            this._ParentRole = default(EntityRef<Role>);
            this._ChildRole = default(EntityRef<Role>);
        }

        /// <summary>
        /// The serializer skips the constructor, so both EntityRef fields are reset here before
        /// deserialized values arrive.
        /// </summary>
        [global::System.Runtime.Serialization.OnDeserializingAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnDeserializing(StreamingContext context)
        {
            this.Initialize();
        }
    }
}
