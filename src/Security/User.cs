/*
 * Maps one row of dbo.Users for LINQ to SQL and carries the same user as a data contract, with
 * Password left out of the contract. Every setter compares first, then raises PropertyChanging,
 * stores the value and raises PropertyChanged, so a DataContext watching the events sees a change
 * only when a value really differs. RoleId and Role are two views of one foreign key: Role keeps
 * both sides of the Role_User association in step and writes RoleId itself, and RoleId refuses a
 * change once the Role reference is loaded or assigned.
 */
namespace solbeBex.Service.Security
{
    using System;
    using System.ComponentModel;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Runtime.Serialization;

    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Users")]
    [DataContract]
    public class User : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        
        private System.Guid _id;
        
        private string _Login;
        
        private Binary _Password;
        
        private System.Nullable<System.Guid> _RemeberCode;
        
        private bool _IsEnabled;
        
        private System.Nullable<System.Guid> _RoleId;
        
        private EntityRef<Role> _Role;

        
        public User()
        {
            this.Initialize();
        }
        
        /// <summary>
        /// IsDbGenerated: the database assigns id on insert and LINQ to SQL writes it back through
        /// this setter, so a value set before inserting is not sent.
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
        
        [DataMember(Order = 2)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Login", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
        public string Login
        {
            get
            {
                return this._Login;
            }
            set
            {
                if ((this._Login != value))
                {
                    this.SendPropertyChanging();
                    this._Login = value;
                    this.SendPropertyChanged("Login");
                }
            }
        }
        
        /// <summary>
        /// Not a DataMember, so the stored password bytes never appear in a serialized User;
        /// UpdateCheck.Never keeps the column out of the WHERE clause of LINQ to SQL's concurrency
        /// check on update.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Password", DbType="Binary(100) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public Binary Password
        {
            get
            {
                return this._Password;
            }
            set
            {
                // Binary compares contents, so assigning a new Binary with equal bytes counts as
                // no change.
                if ((this._Password != value))
                {
                    this.SendPropertyChanging();
                    this._Password = value;
                    this.SendPropertyChanged("Password");
                }
            }
        }
        
        /// <summary>
        /// With no Name in the Column attribute, the property name is the column name, so renaming
        /// RemeberCode changes the column it maps to as well as its data member name.
        /// </summary>
        [DataMember(Order = 3)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RemeberCode", DbType="UniqueIdentifier", UpdateCheck=UpdateCheck.Never)]
        public System.Nullable<System.Guid> RemeberCode
        {
            get
            {
                return this._RemeberCode;
            }
            set
            {
                if ((this._RemeberCode != value))
                {
                    this.SendPropertyChanging();
                    this._RemeberCode = value;
                    this.SendPropertyChanged("RemeberCode");
                }
            }
        }
        
        [DataMember(Order = 4)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsEnabled", DbType="Bit NOT NULL")]
        public bool IsEnabled
        {
            get
            {
                return this._IsEnabled;
            }
            set
            {
                if ((this._IsEnabled != value))
                {
                    this.SendPropertyChanging();
                    this._IsEnabled = value;
                    this.SendPropertyChanged("IsEnabled");
                }
            }
        }
        
        [DataMember(Order = 5)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RoleId", DbType="UniqueIdentifier")]
        public System.Nullable<System.Guid> RoleId
        {
            get
            {
                return this._RoleId;
            }
            set
            {
                if ((this._RoleId != value))
                {
                    // Once Role is loaded or assigned, the key may change only through Role, which
                    // would otherwise disagree with it; setting the value RoleId already holds
                    // skips this check and does not throw.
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
        
        /// <summary>
        /// ThisKey and OtherKey pair RoleId with Role's id; IsForeignKey marks this side as the one
        /// that holds the key.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_User", Storage="_Role", ThisKey="RoleId", OtherKey="id", IsForeignKey=true)]
        public Role Role
        {
            get
            {
                return this._Role.Entity;
            }
            set
            {
                Role previousValue = this._Role.Entity;
                // The second condition lets the first assignment run even with the value already
                // there, such as null on a User whose Role is not loaded, so the reference becomes
                // assigned.
                if (((previousValue != value) 
                            || (this._Role.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // Cleared before Users.Remove runs, so if that removal sets this user's
                        // Role to null again, the check above finds the reference already null and
                        // assigned and does nothing.
                        this._Role.Entity = null;
                        previousValue.Users.Remove(this);
                    }
                    this._Role.Entity = value;
                    if ((value != null))
                    {
                        value.Users.Add(this);
                        // Written to the field, not through RoleId, whose setter would throw now
                        // that _Role holds a value.
                        this._RoleId = value.id;
                    }
                    else
                    {
                        this._RoleId = default(System.Nullable<System.Guid>);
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
        
        [global::System.Runtime.Serialization.OnDeserializingAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void OnDeserializing(StreamingContext context)
        {
            // DataContractSerializer builds the object without calling the constructor, so a
            // deserialized User runs Initialize here instead.
            this.Initialize();
        }
    }
}
