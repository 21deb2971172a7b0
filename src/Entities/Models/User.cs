/*
 * Holds a person's record as a Realm object, with UserId as primary key and nine optional text
 * properties. Every property follows one two-state pattern. While the object is unmanaged (not yet
 * added to a Realm), values live in private backing fields and the setter raises PropertyChanged
 * by hand. Once managed, reads and writes go through Realm's GetValue and SetValue, and the
 * backing fields are no longer read. The values set while unmanaged are the ones Realm copies in
 * when the object is added.
 */
using PropertyChanged;
using Realms;
using System;

namespace MasterLink.Entities.Models
{
    public class User : RealmObject
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string, so an unmanaged User already has a distinct
        /// key before it is added; the setter can still overwrite it.
        /// </summary>
        private string? _UserId = Guid.NewGuid().ToString();
        /// <summary>
        /// DoNotNotify keeps PropertyChanged.Fody from weaving its own notification into these
        /// hand-written setters, so each change is raised once. Preserve keeps the linker from
        /// trimming members that Realm reaches by reflection.
        /// </summary>
        [PrimaryKey]
        [DoNotNotify]
        [Preserve]
        public string? UserId
        {
            // The ! operators only silence nullable warnings and do not check for null.
            get => IsManaged ? GetValue<string>(nameof(UserId))! : this._UserId!;
            set
            {
                // Only the unmanaged branch raises PropertyChanged, because Realm raises change
                // notifications itself for managed objects.
                if (!this.IsManaged)
                {
                    this._UserId = value;
                    RaisePropertyChanged(nameof(UserId));
                }
                else
                {
                    // The key goes through SetValueUnique, Realm's call for primary-key
                    // properties, where all other properties here use SetValue.
                    this.SetValueUnique(nameof(UserId), value);
                }
            }
        }

        private string? _TestPerson;
        /// <summary>
        /// The blank line after these attributes does not detach them; they still apply to
        /// TestPerson.
        /// </summary>
        [DoNotNotify]
        [Preserve]

        public string? TestPerson
        {
            // Unmanaged reads return the backing field as is, so a value never set comes back as
            // null.
            get => IsManaged ? GetValue<string>(nameof(TestPerson))! : this._TestPerson;
            set
            {
                if (!this.IsManaged)
                {
                    this._TestPerson = value;
                    this.RaisePropertyChanged(nameof(TestPerson));
                }
                else
                {
                    this.SetValue(nameof(TestPerson), value);
                }
            }
        }

        private string? _ImageSourcePath;
        [DoNotNotify]
        [Preserve]
        public string? ImageSourcePath
        {
            get => IsManaged ? GetValue<string>(nameof(ImageSourcePath))! : this._ImageSourcePath;
            set
            {
                if (!this.IsManaged)
                {
                    this._ImageSourcePath = value;
                    this.RaisePropertyChanged(nameof(ImageSourcePath));
                }
                else
                {
                    this.SetValue(nameof(ImageSourcePath), value);
                }
            }
        }

        /// <summary>
        /// As in every setter here, any string, null or empty included, is stored without checks.
        /// </summary>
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
                    _Place = value;
                    RaisePropertyChanged(nameof(Place));
                }
                else
                {
                    SetValue(nameof(Place), value);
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
                    _Phone = value;
                    RaisePropertyChanged(nameof(Phone));
                }
                else
                {
                    SetValue(nameof(Phone), value);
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
                    _Email = value;
                    RaisePropertyChanged(nameof(Email));
                }
                else
                {
                    SetValue(nameof(Email), value);
                }
            }
        }

        /// <summary>
        /// Realm creates instances through a public parameterless constructor. Preserve keeps it
        /// from being trimmed even when it is reached only by reflection.
        /// </summary>
        [Preserve]
        public User()
        {
        }
    }
}
