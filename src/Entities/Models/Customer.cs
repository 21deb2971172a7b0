/*
 * Persists a customer as a Realm object whose fields are all strings. Each property keeps its
 * value in a backing field until the object is added to a realm, then reads and writes the realm
 * instead. The primary key starts as a fresh GUID string. Once the object is managed, each write
 * has to happen inside a realm write transaction.
 */
using PropertyChanged;
using Realms;

namespace MasterLink.Entities.Models
{
    /// <summary>
    /// Realm-persisted customer record, in the pattern of User: each property keeps a backing field
    /// while the object is unmanaged and reads or writes the realm once it is managed.
    /// </summary>
    public class Customer : RealmObject
    {
        /// <summary>
        /// Each new instance gets its own GUID string as its key, so callers need not set one
        /// before adding the object.
        /// </summary>
        private string? _CustomerId = Guid.NewGuid().ToString();
        /// <summary>
        /// DoNotNotify keeps the PropertyChanged weaver from adding its own notification, since the
        /// setter raises the event itself.
        /// </summary>
        [PrimaryKey]
        [DoNotNotify]
        [Preserve]
        public string? CustomerId
        {
            // The null-forgiving operator only quiets the compiler; a null stored in the realm
            // still comes back as null.
            get => IsManaged ? GetValue<string>(nameof(CustomerId))! : this._CustomerId!;
            set
            {
                // While unmanaged, nothing else tracks changes, so the setter stores the value and
                // raises PropertyChanged by hand for bindings to see it.
                if (!this.IsManaged)
                {
                    this._CustomerId = value;
                    RaisePropertyChanged(nameof(CustomerId));
                }
                else
                {
                    // The key goes through SetValueUnique, the setter Realm uses for a primary
                    // key, rather than the plain SetValue the other properties use.
                    this.SetValueUnique(nameof(CustomerId), value);
                }
            }
        }

        private string? _CustomerNumber;
        /// <summary>
        /// Same pattern as CustomerId without the key handling: an unmanaged object keeps the value
        /// in its field and a managed one reads and writes the realm.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        public string? CustomerNumber
        {
            get => IsManaged ? GetValue<string>(nameof(CustomerNumber))! : this._CustomerNumber;
            set
            {
                if (!IsManaged)
                {
                    this._CustomerNumber = value;
                    RaisePropertyChanged(nameof(CustomerNumber));
                }
                else
                {
                    // A managed write goes straight to the realm and raises no PropertyChanged
                    // here, so it must run inside a write transaction.
                    this.SetValue(nameof(CustomerNumber), value);
                }
            }
        }

        private string? _Company;
        [DoNotNotify]
        [Preserve]
        public string? Company
        {
            get => IsManaged ? GetValue<string>(nameof(Company))! : this._Company;
            set
            {
                if (!IsManaged)
                {
                    this._Company = value;
                    RaisePropertyChanged(nameof(Company));
                }
                else
                {
                    this.SetValue(nameof(Company), value);
                }
            }
        }

        private string? _ContactPerson;
        [DoNotNotify]
        [Preserve]
        public string? ContactPerson
        {
            get => IsManaged ? GetValue<string>(nameof(ContactPerson))! : this._ContactPerson;
            set
            {
                if (!IsManaged)
                {
                    this._ContactPerson = value;
                    RaisePropertyChanged(nameof(ContactPerson));
                }
                else
                {
                    this.SetValue(nameof(ContactPerson), value);
                }
            }
        }

        private string? _Address;
        [DoNotNotify]
        [Preserve]
        public string? Address
        {
            get => IsManaged ? GetValue<string>(nameof(Address))! : this._Address;
            set
            {
                if (!IsManaged)
                {
                    this._Address = value;
                    RaisePropertyChanged(nameof(Address));
                }
                else
                {
                    this.SetValue(nameof(Address), value);
                }
            }
        }

        private string? _ZipCode;
        [DoNotNotify]
        [Preserve]
        public string? ZipCode
        {
            get => IsManaged ? GetValue<string>(nameof(ZipCode))! : this._ZipCode;
            set
            {
                if (!IsManaged)
                {
                    this._ZipCode = value;
                    RaisePropertyChanged(nameof(ZipCode));
                }
                else
                {
                    this.SetValue(nameof(ZipCode), value);
                }
            }
        }

        private string? _Place;
        [DoNotNotify]
        [Preserve]
        public string? Place
        {
            get => IsManaged ? GetValue<string>(nameof(Place))! : this._Place;
            set
            {
                if (!IsManaged)
                {
                    this._Place = value;
                    RaisePropertyChanged(nameof(Place));
                }
                else
                {
                    this.SetValue(nameof(Place), value);
                }
            }
        }

        private string? _Phone;
        [DoNotNotify]
        [Preserve]
        public string? Phone
        {
            get => IsManaged ? GetValue<string>(nameof(Phone))! : this._Phone;
            set
            {
                if (!IsManaged)
                {
                    this._Phone = value;
                    RaisePropertyChanged(nameof(Phone));
                }
                else
                {
                    this.SetValue(nameof(Phone), value);
                }
            }
        }

        private string? _Email;
        [DoNotNotify]
        [Preserve]
        public string? Email
        {
            get => IsManaged ? GetValue<string>(nameof(Email))! : this._Email;
            set
            {
                if (!IsManaged)
                {
                    this._Email = value;
                    RaisePropertyChanged(nameof(Email));
                }
                else
                {
                    this.SetValue(nameof(Email), value);
                }
            }
        }

        /// <summary>
        /// Realm builds objects it reads through this parameterless constructor, and Preserve keeps
        /// the linker from trimming it away.
        /// </summary>
        [Preserve]
        public Customer()
        {
        }
    }
}
