/*
 * Backs the add-property form. It loads lookup lists from the database, holds the editable
 * Property along with side collections for owners, coordinates, units, bounds, installments and
 * files, and exposes commands for the view to bind. Commands that add media, attachments, POA
 * files and location files copy them into a per-property folder from GetPropertyBaseDir. Until the
 * property has an Id, that folder is a timestamped temporary one. Ownership rows are watched so
 * TotalPercentage stays current, and saving is enabled only while the shares total exactly 100.
 * SaveProperty copies the collections onto CurrentProperty and inserts it, then RenameTempFolder
 * moves the temporary folder to one named after the new Id and rewrites the stored paths before a
 * second save.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using GaldaTia.Models;
using Microsoft.Win32;

namespace GaldaTia.ViewModels
{
    public class AddPropertyViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for SelectedPropertyType; a change here also triggers a reload of the
        /// sub-type list.
        /// </summary>
        private string _selectedPropertyType;
        private int _numberOfInstallments;
        /// <summary>
        /// Starts at the default area unit. LoadLookups resets to this same value when the loaded
        /// AreaUnits lack the current one, and SaveProperty falls back to it when AreaUnit is null.
        /// </summary>
        private string _selectedAreaUnit = "م2";

        /// <summary>
        /// The entity that SaveProperty inserts. SelectedPropertyType and SelectedAreaUnit write
        /// straight into it, while the list collections below are copied onto it only at save time.
        /// </summary>
        public Property CurrentProperty { get; set; }

        /// <summary>
        /// Lookup lists filled by LoadLookups from active items ordered by SortOrder.
        /// PropertySubTypes is the exception: UpdateSubTypes refills it whenever the selected type
        /// changes.
        /// </summary>
        public ObservableCollection<LookupItem> PropertyTypes { get; set; } = new();
        public ObservableCollection<LookupItem> PropertySubTypes { get; set; } = new();
        public ObservableCollection<LookupItem> OfferTypes { get; set; } = new();
        public ObservableCollection<LookupItem> ConstructionStatuses { get; set; } = new();
        public ObservableCollection<LookupItem> OwnershipDocuments { get; set; } = new();
        public ObservableCollection<LookupItem> OwnerStatuses { get; set; } = new();
        public ObservableCollection<LookupItem> AreaUnits { get; set; } = new();

        /// <summary>
        /// Editable owner rows shown in the form. At save time each row becomes an Ownership
        /// carrying only ClientId and Percentage; the name, mobile and identity fields are used for
        /// display, duplicate checks and opening the ID file.
        /// </summary>
        public ObservableCollection<OwnershipRow> Ownerships { get; set; }
        public ObservableCollection<Coordinate> Coordinates { get; set; }
        public ObservableCollection<Unit> Units { get; set; }
        public ObservableCollection<PropertyBound> Bounds { get; set; }
        public ObservableCollection<PropertyAttachment> Attachments { get; set; }
        public ObservableCollection<MediaFile> MediaImages { get; set; }
        public ObservableCollection<MediaFile> MediaVideos { get; set; }

        /// <summary>
        /// Holds up to ten matches from SearchOwner. HasSearchResults is computed from it and has
        /// to be raised by hand after the list changes.
        /// </summary>
        public ObservableCollection<Client> SearchedClients { get; set; }
        public ObservableCollection<PropertyInstallment> PropertyInstallments { get; set; }

        /// <summary>
        /// Files copied by AddPOAFile, one collection per prefix; each new file name takes its
        /// sequence number from the collection's current count.
        /// </summary>
        public ObservableCollection<AuthDocFile> CourtPOAFiles { get; set; }
        public ObservableCollection<AuthDocFile> OfficePOAFiles { get; set; }

        public string SelectedPropertyType
        {
            get => _selectedPropertyType;
            set
            {
                // Only a real change updates the entity and reloads sub-types, so selecting the
                // same type again does not query the database.
                if (_selectedPropertyType != value)
                {
                    _selectedPropertyType = value;
                    if (CurrentProperty != null) CurrentProperty.Type = value;
                    OnPropertyChanged(nameof(SelectedPropertyType));
                    // Runs after the entity is updated, so the sub-type list is rebuilt for the
                    // new name; the previously chosen sub-type is not cleared here.
                    UpdateSubTypes();
                }
            }
        }

        /// <summary>
        /// Setting this does not regenerate installments. GenerateInstallments reads it when
        /// invoked, and SaveProperty uses it as the allowed difference between the installment sum
        /// and the price.
        /// </summary>
        public int NumberOfInstallments
        {
            get => _numberOfInstallments;
            set { _numberOfInstallments = value; OnPropertyChanged(nameof(NumberOfInstallments)); }
        }

        public string SelectedAreaUnit
        {
            get => _selectedAreaUnit;
            set
            {
                if (_selectedAreaUnit != value)
                {
                    _selectedAreaUnit = value;
                    if (CurrentProperty != null) CurrentProperty.AreaUnit = value;
                    OnPropertyChanged(nameof(SelectedAreaUnit));
                }
            }
        }

        private decimal _totalPercentage = 0;
        public decimal TotalPercentage
        {
            get => _totalPercentage;
            // The setter also raises TotalPercentageColor and re-queries SaveCommand. SaveCommand
            // must therefore be assigned before any ownership row is added, or
            // RaiseCanExecuteChanged would be called on null.
            set { _totalPercentage = value; OnPropertyChanged(nameof(TotalPercentage)); OnPropertyChanged(nameof(TotalPercentageColor)); ((RelayCommand)SaveCommand).RaiseCanExecuteChanged(); }
        }

        /// <summary>
        /// The first color is used only at exactly 100; totals such as 99.5 or 100.5 both get the
        /// second.
        /// </summary>
        public string TotalPercentageColor => TotalPercentage == 100 ? "#2E7D32" : "#C62828";
        /// <summary>
        /// With a null collection, Count? yields null and null &gt; 0 is false, so no exception
        /// occurs.
        /// </summary>
        public bool HasSearchResults => SearchedClients?.Count > 0;
        public bool HasVideos => MediaVideos?.Count > 0;

        private bool _hasExternalBrokers = false;
        public bool HasExternalBrokers
        {
            get => _hasExternalBrokers;
            set { _hasExternalBrokers = value; OnPropertyChanged(nameof(HasExternalBrokers)); }
        }

        /// <summary>
        /// Query text for SearchOwner, which trims it; SelectOwner clears it after a client is
        /// picked.
        /// </summary>
        private string _ownerSearchText = "";
        public string OwnerSearchText
        {
            get => _ownerSearchText;
            set { _ownerSearchText = value; OnPropertyChanged(nameof(OwnerSearchText)); }
        }

        /// <summary>
        /// Inputs for AddNewPartner, which trims them and resets all four only after a successful
        /// add.
        /// </summary>
        private string _newPartnerName = "";
        public string NewPartnerName
        {
            get => _newPartnerName;
            set { _newPartnerName = value; OnPropertyChanged(nameof(NewPartnerName)); }
        }

        private string _newPartnerMobile = "";
        public string NewPartnerMobile
        {
            get => _newPartnerMobile;
            set { _newPartnerMobile = value; OnPropertyChanged(nameof(NewPartnerMobile)); }
        }

        private string _newPartnerIdentity = "";
        public string NewPartnerIdentity
        {
            get => _newPartnerIdentity;
            set { _newPartnerIdentity = value; OnPropertyChanged(nameof(NewPartnerIdentity)); }
        }

        private decimal _newPartnerPercentage = 0;
        public decimal NewPartnerPercentage
        {
            get => _newPartnerPercentage;
            set { _newPartnerPercentage = value; OnPropertyChanged(nameof(NewPartnerPercentage)); }
        }

        private string _saveFolderPath = "";
        public string SaveFolderPath
        {
            get => _saveFolderPath;
            // Also raises SaveFolderDisplay, because that text is derived from this path.
            set { _saveFolderPath = value; OnPropertyChanged(nameof(SaveFolderPath)); OnPropertyChanged(nameof(SaveFolderDisplay)); }
        }

        /// <summary>
        /// Shows a placeholder message while no folder is chosen; in that case GetPropertyBaseDir
        /// falls back to the settings folder or the application folder.
        /// </summary>
        public string SaveFolderDisplay => string.IsNullOrWhiteSpace(SaveFolderPath) ? "(سيُستخدم المجلد المحدد في الإعدادات)" : SaveFolderPath;

        public ICommand SaveCommand { get; }
        public ICommand AddCoordinateCommand { get; }
        public ICommand AddUnitCommand { get; }
        public ICommand AddOwnershipCommand { get; }
        public ICommand RemoveCoordinateCommand { get; }
        public ICommand RemoveUnitCommand { get; }
        public ICommand RemoveOwnershipCommand { get; }
        public ICommand AddAttachmentCommand { get; }
        public ICommand RemoveAttachmentCommand { get; }
        public ICommand OpenAttachmentCommand { get; }
        public ICommand SearchOwnerCommand { get; }
        public ICommand SelectOwnerCommand { get; }
        public ICommand OpenOwnerIdCommand { get; }
        public ICommand AddMediaImageCommand { get; }
        public ICommand AddMediaVideoCommand { get; }
        public ICommand AddNewPartnerCommand { get; }
        public ICommand RemoveMediaCommand { get; }
        public ICommand GenerateInstallmentsCommand { get; }
        public ICommand ChooseFolderCommand { get; }
        public ICommand AddCourtPOACommand { get; }
        public ICommand RemoveCourtPOACommand { get; }
        public ICommand AddOfficePOACommand { get; }
        public ICommand RemoveOfficePOACommand { get; }
        public ICommand UploadKmzCommand { get; }
        public ICommand OpenKmzCommand { get; }

        /// <summary>
        /// Supplied by the view. AddAttachment calls it with the property id text, the file
        /// extension and the target folder, and expects a name without extension back; a null
        /// delegate or a blank result cancels the attachment.
        /// </summary>
        public Func<string, string, string, string> ShowFileNameDialog { get; set; }

        public AddPropertyViewModel()
        {
            // Every collection is created before LoadLookups runs and before any default row is
            // added to them.
            CurrentProperty = new Property();
            Ownerships = new ObservableCollection<OwnershipRow>();
            Coordinates = new ObservableCollection<Coordinate>();
            Units = new ObservableCollection<Unit>();
            Bounds = new ObservableCollection<PropertyBound>();
            Attachments = new ObservableCollection<PropertyAttachment>();
            MediaImages = new ObservableCollection<MediaFile>();
            MediaVideos = new ObservableCollection<MediaFile>();
            SearchedClients = new ObservableCollection<Client>();
            PropertyInstallments = new ObservableCollection<PropertyInstallment>();
            CourtPOAFiles = new ObservableCollection<AuthDocFile>();
            OfficePOAFiles = new ObservableCollection<AuthDocFile>();

            // LoadLookups reports a failure in a message box itself, so construction still
            // completes, with empty lookup lists.
            LoadLookups();

            // One bound row per direction is created up front; no command adds or removes bounds
            // later.
            Bounds.Add(new PropertyBound { Direction = "شمال" });
            Bounds.Add(new PropertyBound { Direction = "جنوب" });
            Bounds.Add(new PropertyBound { Direction = "شرق" });
            Bounds.Add(new PropertyBound { Direction = "غرب" });

            // Seeds four numbered points at zero. AddCoordinateCommand continues numbering from
            // the current count, so a fifth point gets 5.
            for (int i = 1; i <= 4; i++) Coordinates.Add(new Coordinate { PointNumber = i, N = 0, E = 0 });
            Units.Add(new Unit { UnitNumber = "1" });

            // Subscribed before any row exists, so each added row gets its PropertyChanged hook
            // and the total is recalculated.
            Ownerships.CollectionChanged += Ownerships_CollectionChanged;

            // CanSaveProperty gates saving, and it is re-queried each time TotalPercentage is set.
            SaveCommand = new RelayCommand(SaveProperty, CanSaveProperty);
            AddCoordinateCommand = new RelayCommand(_ => Coordinates.Add(new Coordinate { PointNumber = Coordinates.Count + 1 }));
            AddUnitCommand = new RelayCommand(_ => Units.Add(new Unit { UnitNumber = (Units.Count + 1).ToString() }));
            AddOwnershipCommand = new RelayCommand(_ => Ownerships.Add(new OwnershipRow()));

            RemoveCoordinateCommand = new RelayCommand(o => { if (o is Coordinate c) Coordinates.Remove(c); });
            RemoveUnitCommand = new RelayCommand(o => { if (o is Unit u) Units.Remove(u); });
            RemoveOwnershipCommand = new RelayCommand(o => { if (o is OwnershipRow w) Ownerships.Remove(w); });

            AddAttachmentCommand = new RelayCommand(AddAttachment);
            RemoveAttachmentCommand = new RelayCommand(o => { if (o is PropertyAttachment a) Attachments.Remove(a); });
            OpenAttachmentCommand = new RelayCommand(OpenAttachment);

            SearchOwnerCommand = new RelayCommand(SearchOwner);
            SelectOwnerCommand = new RelayCommand(SelectOwner);
            OpenOwnerIdCommand = new RelayCommand(OpenOwnerId);

            AddMediaImageCommand = new RelayCommand(AddMediaImages);
            AddMediaVideoCommand = new RelayCommand(AddMediaVideo);
            // Enabled only when name and mobile contain non-blank text; AddNewPartner repeats the
            // check on the trimmed values.
            AddNewPartnerCommand = new RelayCommand(AddNewPartner, o => !string.IsNullOrWhiteSpace(NewPartnerName) && !string.IsNullOrWhiteSpace(NewPartnerMobile));
            RemoveMediaCommand = new RelayCommand(RemoveMedia);
            GenerateInstallmentsCommand = new RelayCommand(GenerateInstallments);
            ChooseFolderCommand = new RelayCommand(ChooseFolder);
            AddCourtPOACommand = new RelayCommand(AddCourtPOA);
            RemoveCourtPOACommand = new RelayCommand(o => { if (o is AuthDocFile a) CourtPOAFiles.Remove(a); });
            AddOfficePOACommand = new RelayCommand(AddOfficePOA);
            RemoveOfficePOACommand = new RelayCommand(o => { if (o is AuthDocFile a) OfficePOAFiles.Remove(a); });
            UploadKmzCommand = new RelayCommand(UploadKmz);
            // Enabled only when a path is set and the file still exists on disk. UploadKmz raises
            // CanExecuteChanged after storing a new path.
            OpenKmzCommand   = new RelayCommand(OpenKmz, _ => !string.IsNullOrWhiteSpace(CurrentProperty.KmzFilePath) && File.Exists(CurrentProperty.KmzFilePath));

            // Preloads the save folder from the first settings row when it has a non-blank
            // DocumentsBasePath. Any database error is ignored, and the folder then stays blank.
            try { using var db = new SyrotroDbContext(); var s = db.Settings.FirstOrDefault(); if (s?.DocumentsBasePath is string bp && !string.IsNullOrWhiteSpace(bp)) SaveFolderPath = bp; }
            catch { }
        }

        /// <summary>
        /// Reads all active lookup items in one ordered query, then splits them by CategoryId into
        /// the bound lists. Each list is cleared first, so a repeated call replaces its contents
        /// rather than appending to them.
        /// </summary>
        private void LoadLookups()
        {
            try
            {
                using var db = new SyrotroDbContext();
                var allItems = db.LookupItems.Where(i => i.IsActive).OrderBy(i => i.SortOrder).ToList();

                PropertyTypes.Clear();
                foreach (var t in allItems.Where(x => x.CategoryId == "PropertyType")) PropertyTypes.Add(t);

                OfferTypes.Clear();
                foreach (var t in allItems.Where(x => x.CategoryId == "OfferType")) OfferTypes.Add(t);

                ConstructionStatuses.Clear();
                foreach (var t in allItems.Where(x => x.CategoryId == "ConstructionStatus")) ConstructionStatuses.Add(t);

                OwnershipDocuments.Clear();
                foreach (var t in allItems.Where(x => x.CategoryId == "OwnershipDocument")) OwnershipDocuments.Add(t);

                OwnerStatuses.Clear();
                var sts = allItems.Where(x => x.CategoryId == "OwnerStatus").ToList();
                // When the database has no owner-status items, three built-in names are added so
                // the list is not left empty.
                if (sts.Any()) foreach (var st in sts) OwnerStatuses.Add(st);
                else { OwnerStatuses.Add(new LookupItem { Name = "المالك نفسه" }); OwnerStatuses.Add(new LookupItem { Name = "وكيل" }); OwnerStatuses.Add(new LookupItem { Name = "مفوض" }); }

                AreaUnits.Clear();
                foreach (var u in allItems.Where(x => x.CategoryId == "AreaUnit")) AreaUnits.Add(u);
                // Resets the selected unit when it is blank or not among the loaded names. Because
                // the setter ignores an equal value, nothing is raised if the unit already holds
                // the default.
                if (string.IsNullOrWhiteSpace(SelectedAreaUnit) || !AreaUnits.Any(u => u.Name == SelectedAreaUnit)) SelectedAreaUnit = "م2";
            }
            catch (Exception ex) { System.Windows.MessageBox.Show("تعذّر تحميل القوائم:\n" + ex.Message, "خطأ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); }
        }

        /// <summary>
        /// Finds the PropertyType item whose Name equals the selection, then loads its active
        /// children from the PropertySubType category by ParentId. The list is cleared before the
        /// lookup, so a type with no matching item leaves it empty, and errors are swallowed.
        /// </summary>
        private void UpdateSubTypes()
        {
            try
            {
                using var db = new SyrotroDbContext();
                PropertySubTypes.Clear();
                var parent = db.LookupItems.FirstOrDefault(i => i.CategoryId == "PropertyType" && i.Name == SelectedPropertyType);
                if (parent != null)
                {
                    var subItems = db.LookupItems.Where(i => i.CategoryId == "PropertySubType" && i.ParentId == parent.Id && i.IsActive).ToList();
                    foreach (var item in subItems) PropertySubTypes.Add(item);
                }
            }
            catch { }
        }

        /// <summary>
        /// Hooks PropertyChanged on each added row and unhooks each removed row, then recomputes
        /// the total. Items must implement INotifyPropertyChanged, or the foreach cast throws.
        /// </summary>
        private void Ownerships_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null) foreach (System.ComponentModel.INotifyPropertyChanged i in e.NewItems) i.PropertyChanged += Ownership_PropertyChanged;
            if (e.OldItems != null) foreach (System.ComponentModel.INotifyPropertyChanged i in e.OldItems) i.PropertyChanged -= Ownership_PropertyChanged;
            CalculateTotalPercentage();
        }

        private void Ownership_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => CalculateTotalPercentage();

        /// <summary>
        /// A change to any property of any row triggers a full re-sum. For example, shares of 60
        /// and 40 give 100 and enable saving; editing 40 to 30 gives 90.
        /// </summary>
        private void CalculateTotalPercentage() => TotalPercentage = Ownerships.Sum(o => o.Percentage);

        private bool _saved; // بعد الحفظ الناجح لا يُعاد إضافة السجل نفسه
        /// <summary>
        /// Requires at least one owner and a total of exactly 100. The non-empty check is also what
        /// lets SaveProperty call First() on Ownerships.
        /// </summary>
        private bool CanSaveProperty(object _) => !_saved && Ownerships.Count > 0 && TotalPercentage == 100m;

        /// <summary>
        /// Validates the form, copies its collections onto CurrentProperty, inserts the entity and
        /// moves its file folder. Nothing is written when the app is not activated or the
        /// installment check fails. Any exception is shown together with its inner message and
        /// leaves _saved false.
        /// </summary>
        private void SaveProperty(object _)
        {
            if (!App.IsAppActivated) { System.Windows.MessageBox.Show("عذراً، حفظ بيانات العقارات غير متاح في النسخة التجريبية.", "تنبيه", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); return; }
            try
            {
                // Trims the text fields and turns null into an empty string, except AreaUnit,
                // which falls back to the default unit.
                CurrentProperty.Type = CurrentProperty.Type?.Trim() ?? "";
                CurrentProperty.OfferType = CurrentProperty.OfferType?.Trim() ?? "";
                CurrentProperty.City = CurrentProperty.City?.Trim() ?? "";
                CurrentProperty.District = CurrentProperty.District?.Trim() ?? "";
                CurrentProperty.ConstructionStatus = CurrentProperty.ConstructionStatus?.Trim() ?? "";
                CurrentProperty.SubType = CurrentProperty.SubType?.Trim() ?? "";
                CurrentProperty.OwnershipDocument = CurrentProperty.OwnershipDocument?.Trim() ?? "";
                CurrentProperty.AreaUnit = CurrentProperty.AreaUnit?.Trim() ?? "م2";

                // Allows a difference of one per installment: with 12 installments and a price of
                // 12000, sums from 11988 to 12012 pass. The check is skipped when the count is
                // zero or negative.
                if (CurrentProperty.IsInstallmentPayment && NumberOfInstallments > 0)
                {
                    var sum = PropertyInstallments.Sum(i => i.Amount);
                    var allowed = (decimal)NumberOfInstallments;
                    if (Math.Abs(sum - CurrentProperty.InstallmentPrice) > allowed)
                    {
                        System.Windows.MessageBox.Show($"مجموع الدفعات ({sum}) لا يتطابق مع سعر التقسيط المذكور ({CurrentProperty.InstallmentPrice}).\nالفرق المسموح به هو ±{allowed}.", "خطأ في مجموع الدفعات", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                }

                // Only ClientId and Percentage are carried into the saved Ownership models.
                var ownershipModels = Ownerships.Select(r => new Ownership { ClientId = r.ClientId, Percentage = r.Percentage }).ToList();
                // OrderByDescending is stable, so when two owners share the top percentage, the
                // one added first becomes OwnerClientId.
                CurrentProperty.OwnerClientId = Ownerships.OrderByDescending(o => o.Percentage).First().ClientId; // المالك الأكبر حصة (ملف العميل يقرأه)
                // ToList builds new lists that hold the same item objects. Path rewrites made
                // later through CurrentProperty.Attachments therefore also show in the form's
                // Attachments.
                CurrentProperty.Coordinates = Coordinates.ToList();
                CurrentProperty.Units = Units.ToList();
                CurrentProperty.Ownerships = ownershipModels;
                CurrentProperty.Bounds = Bounds.ToList();
                CurrentProperty.Attachments = Attachments.ToList();

                // Installment rows are dropped when the property is not paid in installments, even
                // if some were generated.
                if (CurrentProperty.IsInstallmentPayment) CurrentProperty.PropertyInstallments = PropertyInstallments.ToList();
                else CurrentProperty.PropertyInstallments = new System.Collections.Generic.List<PropertyInstallment>();

                // Called before the insert, while the entity has no Id, so it returns the
                // temporary folder that holds the files added so far; it also creates that folder
                // if no file was added.
                var tempDir = GetPropertyBaseDir();
                int newId;
                using (var db = new SyrotroDbContext())
                {
                    // The first SaveChanges assigns the Id. RenameTempFolder then changes paths on
                    // the entities this context is tracking, and the second SaveChanges stores
                    // those new paths.
                    db.Properties.Add(CurrentProperty);
                    db.SaveChanges();
                    newId = CurrentProperty.Id;
                    RenameTempFolder(tempDir, newId);
                    db.SaveChanges();
                }
                _saved = true;

                System.Windows.MessageBox.Show($"✅ تم حفظ العقار رقم ({newId}) بجميع تفاصيله بنجاح!\nمجلد الملفات: SYROTRO_Files\\Property_{newId}", "نجاح", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex) { System.Windows.MessageBox.Show("خطأ عند حفظ العقار:\n" + ex.Message + "\n" + ex.InnerException?.Message, "خطأ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); }
        }

        // ينقل المجلد المؤقت لهذا العقار إلى Property_{id} ويحدّث المسارات المحفوظة التي تشير إليه
        private void RenameTempFolder(string tempDir, int propertyId)
        {
            try
            {
                // The new folder sits beside the temporary one under the same base folder, so
                // base\Property_NEW_<time> becomes base\Property_42.
                var newDir = Path.Combine(Path.GetDirectoryName(tempDir), $"Property_{propertyId}");
                // If a folder with that name already exists, nothing is moved and the stored paths
                // keep pointing at the temporary folder.
                if (Directory.Exists(newDir)) return;
                Directory.Move(tempDir, newDir);
                // Paths are rewritten by plain string replacement of the old folder prefix. If any
                // step fails, only a warning is shown, and the property row stays saved.
                foreach (var a in CurrentProperty.Attachments) a.FilePath = a.FilePath.Replace(tempDir, newDir);
                CurrentProperty.KmzFilePath = CurrentProperty.KmzFilePath?.Replace(tempDir, newDir);
            }
            catch (Exception ex) { System.Windows.MessageBox.Show("تعذّر نقل ملفات العقار من المجلد المؤقت:\n" + tempDir + "\n" + ex.Message, "تنبيه", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); }
        }

        /// <summary>
        /// Splits InstallmentPrice into NumberOfInstallments whole-number amounts, replacing any
        /// existing rows. Both values must be positive; otherwise a warning is shown and the
        /// current list is kept.
        /// </summary>
        private void GenerateInstallments(object _)
        {
            if (NumberOfInstallments <= 0 || CurrentProperty.InstallmentPrice <= 0)
            {
                System.Windows.MessageBox.Show("الرجاء إدخال سعر التقسيط وعدد الدفعات بشكل صحيح.", "تنبيه", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }
            PropertyInstallments.Clear();
            // Floor gives equal base amounts, and the leftover is added to the last installment.
            // For example, 1000 over 3 gives 333, 333 and 334, and 1000.50 over 3 gives a last
            // amount of 334.50.
            var baseAmount = Math.Floor(CurrentProperty.InstallmentPrice / NumberOfInstallments);
            var remainder = CurrentProperty.InstallmentPrice - (baseAmount * NumberOfInstallments);

            for (int i = 1; i <= NumberOfInstallments; i++)
            {
                var amt = baseAmount;
                if (i == NumberOfInstallments) amt += remainder;
                PropertyInstallments.Add(new PropertyInstallment { Name = $"الدفعة {i}", Amount = amt, Notes = "" });
            }
        }

        /// <summary>
        /// Adds an owner row from the typed name, mobile and identity, reusing a client with the
        /// same mobile or creating a new one. A new client is written to the database at once,
        /// whether or not the property is saved later.
        /// </summary>
        private void AddNewPartner(object _)
        {
            var name = NewPartnerName?.Trim() ?? "";
            var mobile = NewPartnerMobile?.Trim() ?? "";
            var identity = NewPartnerIdentity?.Trim() ?? "";
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(mobile)) { System.Windows.MessageBox.Show("يرجى إدخال الاسم ورقم الجوال على الأقل.", "حقول مطلوبة", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); return; }
            // Before any database access, rejects a partner whose mobile or name already matches a
            // row in the list.
            if (Ownerships.Any(o => o.ClientMobile == mobile || o.ClientName == name)) { System.Windows.MessageBox.Show("الشريك (" + name + ") مضاف مسبقاً في القائمة.", "تنبيه", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); return; }
            try
            {
                int clientId;
                using (var db = new SyrotroDbContext())
                {
                    // Matching is by exact trimmed mobile only. Stored values take precedence over
                    // typed ones, and a typed value is used only where the stored value is null.
                    var existing = db.Clients.FirstOrDefault(c => c.Mobile == mobile);
                    if (existing != null)
                    {
                        clientId = existing.Id;
                        var row = new OwnershipRow { ClientId = existing.Id, ClientName = existing.Name ?? name, ClientMobile = existing.Mobile ?? mobile, ClientIdentityNumber = existing.IdentityNumber ?? identity, ClientIdentityPath = existing.IdentityDocumentPath ?? "", Percentage = NewPartnerPercentage };
                        Ownerships.Add(row);
                        System.Windows.MessageBox.Show("✅ الشريك '" + name + "' موجود مسبقاً برقم العميل (" + existing.Id + ")\nتم إضافته للشركاء.", "تم", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    }
                    else
                    {
                        // The new client is saved immediately so its generated Id can go into the
                        // ownership row.
                        var nc = new Client { Name = name, Mobile = mobile, IdentityNumber = identity, Address = "", IdentityDocumentPath = "" };
                        db.Clients.Add(nc);
                        db.SaveChanges();
                        clientId = nc.Id;
                        Ownerships.Add(new OwnershipRow { ClientId = clientId, ClientName = name, ClientMobile = mobile, ClientIdentityNumber = identity, Percentage = NewPartnerPercentage });
                        System.Windows.MessageBox.Show("✅ تم تسجيل '" + name + "' كعميل جديد برقم (" + clientId + ")\nوإضافته كشريك في العقار.", "تم الحفظ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    }
                }
                // Clearing happens only after a successful add; on an exception the inputs remain
                // for another attempt.
                NewPartnerName = ""; NewPartnerMobile = ""; NewPartnerIdentity = ""; NewPartnerPercentage = 0;
            }
            catch (Exception ex) { System.Windows.MessageBox.Show("خطأ عند إضافة الشريك:\n" + ex.Message, "خطأ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); }
        }

        /// <summary>
        /// Blank text returns without touching earlier results. Otherwise it matches clients whose
        /// name, mobile or identity number contains the text, keeps at most ten, and raises
        /// HasSearchResults; database errors are not caught here.
        /// </summary>
        private void SearchOwner(object _)
        {
            var q = OwnerSearchText?.Trim() ?? "";
            if (string.IsNullOrEmpty(q)) return;
            using var db = new SyrotroDbContext();
            var results = db.Clients.Where(c => c.Name.Contains(q) || c.Mobile.Contains(q) || c.IdentityNumber.Contains(q)).Take(10).ToList();
            SearchedClients.Clear(); foreach (var c in results) SearchedClients.Add(c);
            OnPropertyChanged(nameof(HasSearchResults));
        }

        /// <summary>
        /// Adds the chosen client as a row at 0 percent, so the total does not change until the
        /// user enters a share. A client whose Id is already in the list is refused, and after an
        /// add the search text and results are cleared.
        /// </summary>
        private void SelectOwner(object parameter)
        {
            if (parameter is Client c)
            {
                if (Ownerships.Any(o => o.ClientId == c.Id)) { System.Windows.MessageBox.Show("العميل (" + c.Name + ") مضاف مسبقاً كشريك.", "تنبيه", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); return; }
                Ownerships.Add(new OwnershipRow { ClientId = c.Id, ClientName = c.Name ?? "", ClientMobile = c.Mobile ?? "", ClientIdentityNumber = c.IdentityNumber ?? "", ClientIdentityPath = c.IdentityDocumentPath ?? "", Percentage = 0 });
                SearchedClients.Clear(); OwnerSearchText = ""; OnPropertyChanged(nameof(HasSearchResults));
            }
        }

        /// <summary>
        /// Opens the row's identity file with the shell's default program, or tells the user there
        /// is none when the path is blank or the file is missing on disk.
        /// </summary>
        private void OpenOwnerId(object parameter)
        {
            if (parameter is OwnershipRow row)
            {
                if (!string.IsNullOrWhiteSpace(row.ClientIdentityPath) && File.Exists(row.ClientIdentityPath))
                {
                    try { Process.Start(new ProcessStartInfo { FileName = row.ClientIdentityPath, UseShellExecute = true }); }
                    catch (Exception ex) { System.Windows.MessageBox.Show("تعذر فتح الهوية:\n" + ex.Message); }
                }
                else System.Windows.MessageBox.Show("لا توجد صورة هوية مرفوعة للشريك: " + row.ClientName, "لا توجد وثيقة", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Copies each chosen image into the image subfolder, stamping the settings logo on it when
        /// one exists. Each file is handled in its own try, so one failure does not stop the rest.
        /// </summary>
        private void AddMediaImages(object _)
        {
            var dg = new OpenFileDialog { Title = "اختر صور العقار", Filter = "صور|*.jpg;*.jpeg;*.png;*.webp;*.bmp", Multiselect = true };
            if (!dg.ShowDialog().GetValueOrDefault()) return;
            var dir = Path.Combine(GetPropertyBaseDir(), "صور");
            var logoPath = GetLogoPath();
            foreach (var file in dg.FileNames)
            {
                var ext = Path.GetExtension(file).ToLower();
                // Combines a millisecond timestamp with the current count plus one; for example,
                // an image added when two are already listed gets the suffix _3.
                var safeName = $"صورة_{DateTime.Now:yyyyMMdd_HHmmss_fff}_{MediaImages.Count + 1}{ext}";
                var dest = Path.Combine(dir, safeName);
                try
                {
                    bool hasLogo = !string.IsNullOrWhiteSpace(logoPath) && File.Exists(logoPath);

                    if (hasLogo)
                    {
                        using var src = System.Drawing.Image.FromFile(file);
                        using var logo = System.Drawing.Image.FromFile(logoPath);
                        using var g = System.Drawing.Graphics.FromImage(src);
                        // Scales the logo to 30% of the photo's width, keeps its aspect ratio and
                        // centers it. A 2000x1000 photo with a 400x200 logo gets a 600x300 logo at
                        // (700, 350).
                        int lw = (int)(src.Width * 0.30);
                        int lh = (int)(logo.Height * ((float)lw / logo.Width));
                        int lx = (src.Width - lw) / 2;
                        int ly = (src.Height - lh) / 2;
                        // Matrix33 scales the alpha channel, so the logo is drawn at half opacity.
                        var cm = new System.Drawing.Imaging.ColorMatrix { Matrix33 = 0.5f };
                        using var ia = new System.Drawing.Imaging.ImageAttributes();
                        ia.SetColorMatrix(cm);
                        g.DrawImage(logo, new System.Drawing.Rectangle(lx, ly, lw, lh),
                            0, 0, logo.Width, logo.Height, System.Drawing.GraphicsUnit.Pixel, ia);
                        // The result is written to the destination path; the chosen source file is
                        // only read.
                        src.Save(dest);
                    }
                    else
                    {
                        // Without a logo, the file is copied unchanged, overwriting any file of
                        // the same name.
                        File.Copy(file, dest, true);
                    }
                    MediaImages.Add(new MediaFile { FileName = safeName, FilePath = dest, UploadDate = DateTime.Now });
                }
                catch (Exception ex) { System.Windows.MessageBox.Show("خطأ في الصورة " + Path.GetFileName(file) + ":\n" + ex.Message); }
            }
            OnPropertyChanged(nameof(HasVideos));
        }

        /// <summary>
        /// Copies each chosen video into the video subfolder using the same naming scheme as
        /// images, with no processing, then raises HasVideos so the view can show the list.
        /// </summary>
        private void AddMediaVideo(object _)
        {
            var dg = new OpenFileDialog { Title = "اختر فيديو العقار", Filter = "فيديو|*.mp4;*.avi;*.mov;*.mkv;*.wmv", Multiselect = true };
            if (!dg.ShowDialog().GetValueOrDefault()) return;
            var dir = Path.Combine(GetPropertyBaseDir(), "فيديو");
            foreach (var file in dg.FileNames)
            {
                var ext = Path.GetExtension(file).ToLower();
                var safeName = $"فيديو_{DateTime.Now:yyyyMMdd_HHmmss_fff}_{MediaVideos.Count + 1}{ext}";
                var dest = Path.Combine(dir, safeName);
                try { File.Copy(file, dest, true); MediaVideos.Add(new MediaFile { FileName = safeName, FilePath = dest, UploadDate = DateTime.Now, IsVideo = true }); }
                catch (Exception ex) { System.Windows.MessageBox.Show("خطأ في الفيديو " + Path.GetFileName(file) + ":\n" + ex.Message); }
            }
            OnPropertyChanged(nameof(HasVideos));
        }

        /// <summary>
        /// Removes the item from both lists; removing it from the list that does not hold it has no
        /// effect. The copied file stays on disk.
        /// </summary>
        private void RemoveMedia(object parameter)
        {
            if (parameter is MediaFile m) { MediaImages.Remove(m); MediaVideos.Remove(m); OnPropertyChanged(nameof(HasVideos)); }
        }

        /// <summary>
        /// Copies one chosen document into the files subfolder, named by ShowFileNameDialog plus
        /// the original extension, and asks before replacing an existing file of that name.
        /// </summary>
        private void AddAttachment(object _)
        {
            var dlg = new OpenFileDialog { Title = "اختر الوثائق الرسمية (صك، عقد، سند...)" };
            dlg.Multiselect = false;
            if (!dlg.ShowDialog().GetValueOrDefault()) return;
            var origFile = dlg.FileName;
            var ext = Path.GetExtension(origFile);
            var filesDir = Path.Combine(GetPropertyBaseDir(), "ملفات");
            Directory.CreateDirectory(filesDir);

            string propId;
            // For an unsaved property, the id passed to the name dialog is the current maximum Id
            // plus one, or 1 when the table is empty. It is a prediction, not the Id the later
            // insert assigns. On a database error an empty string is passed instead.
            if (CurrentProperty.Id > 0) { propId = CurrentProperty.Id.ToString(); }
            else
            {
                // عقار جديد: احسب الـ ID التالي من قاعدة البيانات
                try
                {
                    using var db = new SyrotroDbContext();
                    int nextId = db.Properties.Any() ? db.Properties.Max(p => p.Id) + 1 : 1;
                    propId = nextId.ToString();
                }
                catch { propId = ""; }
            }

            var docName = ShowFileNameDialog?.Invoke(propId, ext, filesDir);
            if (string.IsNullOrWhiteSpace(docName)) return;
            var finalName = docName + ext;
            var dest = Path.Combine(filesDir, finalName);

            // Declining the overwrite prompt leaves both the existing file and the list unchanged.
            if (File.Exists(dest))
            {
                var res = System.Windows.MessageBox.Show("الملف '" + finalName + "' موجود مسبقاً. هل تريد الاستبدال؟", "تأكيد", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                if (res != System.Windows.MessageBoxResult.Yes) return;
            }
            try
            {
                File.Copy(origFile, dest, true);
                // The chosen name without its extension is stored as the description.
                Attachments.Add(new PropertyAttachment { FileName = finalName, FilePath = dest, UploadDate = DateTime.Now, Description = docName });
                System.Windows.MessageBox.Show("✅ تم حفظ: " + finalName + "\nفي: " + filesDir, "تم", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex) { System.Windows.MessageBox.Show("خطأ في الملف:\n" + ex.Message, "خطأ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); }
        }

        private string GuessDocumentName(string original)
        {
            var propId = CurrentProperty.Id > 0 ? CurrentProperty.Id.ToString() : "جديد";
            var map = new[] { ("صك", "صك_" + propId), ("deed", "صك_" + propId), ("هوية", "هوية_" + propId), ("id", "هوية_" + propId), ("عقد", "عقد_" + propId), ("رخصة", "رخصة_" + propId) };
            foreach (var (kw, name) in map) if (original.Contains(kw, StringComparison.OrdinalIgnoreCase)) return name;
            return original;
        }

        /// <summary>
        /// Does nothing when the parameter is not an attachment or its file no longer exists;
        /// otherwise it opens the file with the shell's default program.
        /// </summary>
        private void OpenAttachment(object parameter)
        {
            if (parameter is PropertyAttachment a && File.Exists(a.FilePath))
                try { Process.Start(new ProcessStartInfo { FileName = a.FilePath, UseShellExecute = true }); }
                catch (Exception ex) { System.Windows.MessageBox.Show("تعذر فتح الملف:\n" + ex.Message); }
        }

        /// <summary>
        /// Uses a file dialog as a folder picker. File-existence checks are off, the file name is a
        /// placeholder and the filter matches no files, so accepting inside a folder returns the
        /// placeholder path and its directory part becomes SaveFolderPath.
        /// </summary>
        private void ChooseFolder(object _)
        {
            var dlg = new OpenFileDialog { Title = "اختر المجلد الرئيسي لحفظ ملفات العقارات", CheckFileExists = false, CheckPathExists = true, FileName = "اختر هذا المجلد", Filter = "مجلد|*.thisDoesNotExist", ValidateNames = false };
            if (!string.IsNullOrWhiteSpace(SaveFolderPath) && Directory.Exists(SaveFolderPath)) dlg.InitialDirectory = SaveFolderPath;
            if (dlg.ShowDialog().GetValueOrDefault()) SaveFolderPath = Path.GetDirectoryName(dlg.FileName) ?? dlg.FileName;
        }

        private void AddCourtPOA(object _) => AddPOAFile("وكالة محكمة", CourtPOAFiles);
        private void AddOfficePOA(object _) => AddPOAFile("وكالة مكتب", OfficePOAFiles);

        /// <summary>
        /// Copies one chosen file into a separate subfolder, which is created here because
        /// GetPropertyBaseDir does not make it. The name is the prefix, a sequence number and the
        /// property id, so the second file in a collection for property 7, a .pdf, becomes prefix
        /// followed by 2_7.pdf.
        /// </summary>
        private void AddPOAFile(string prefix, System.Collections.ObjectModel.ObservableCollection<AuthDocFile> collection)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Title = "اختر ملف " + prefix, Filter = "ملفات|*.pdf;*.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff", Multiselect = false };
            if (!dlg.ShowDialog().GetValueOrDefault()) return;
            var orig = dlg.FileName; var ext = System.IO.Path.GetExtension(orig);
            var poaDir = System.IO.Path.Combine(GetPropertyBaseDir(), "وكالات");
            System.IO.Directory.CreateDirectory(poaDir);
            string propId;
            // Uses the saved Id, or for an unsaved property the predicted maximum Id plus one; a
            // fixed fallback text is used if the database read fails.
            if (CurrentProperty.Id > 0) { propId = CurrentProperty.Id.ToString(); }
            else
            {
                try
                {
                    using var db = new SyrotroDbContext();
                    int nextId = db.Properties.Any() ? db.Properties.Max(p => p.Id) + 1 : 1;
                    propId = nextId.ToString();
                }
                catch { propId = "جديد"; }
            }
            int num = collection.Count + 1;
            var finalName = (prefix + num) + "_" + propId + ext;
            var dest = System.IO.Path.Combine(poaDir, finalName);
            try { System.IO.File.Copy(orig, dest, true); collection.Add(new AuthDocFile { FileName = finalName, FilePath = dest, UploadDate = DateTime.Now }); System.Windows.MessageBox.Show("✅ تم حفظ: " + finalName + "\nفي: " + poaDir, "تم", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information); }
            catch (Exception ex) { System.Windows.MessageBox.Show("خطأ في الملف:\n" + ex.Message, "خطأ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); }
        }

        // مجلد مؤقت واحد للعقار الجديد طوال الجلسة (يُنقل إلى Property_{id} عند الحفظ)
        private readonly string _tempFolderName = $"Property_NEW_{DateTime.Now:yyyyMMdd_HHmmss}";

        /// <summary>
        /// Resolves the base folder in this order: SaveFolderPath, then the first settings row's
        /// DocumentsBasePath, then SYROTRO_Files under the application folder. The property folder
        /// is Property_{Id} once saved and the session's temporary name before that. Four
        /// subfolders are created on every call, with existing ones left as they are.
        /// </summary>
        private string GetPropertyBaseDir()
        {
            string baseFolder = SaveFolderPath;
            if (string.IsNullOrWhiteSpace(baseFolder))
            {
                // A settings read error is ignored and leads to the application-folder fallback.
                try { using var db = new SyrotroDbContext(); baseFolder = db.Settings.FirstOrDefault()?.DocumentsBasePath ?? ""; }
                catch { }
            }
            if (string.IsNullOrWhiteSpace(baseFolder)) baseFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SYROTRO_Files");

            string folderName = CurrentProperty.Id > 0 ? $"Property_{CurrentProperty.Id}" : _tempFolderName;
            var propDir = Path.Combine(baseFolder, folderName);
            Directory.CreateDirectory(Path.Combine(propDir, "ملفات"));
            Directory.CreateDirectory(Path.Combine(propDir, "صور"));
            Directory.CreateDirectory(Path.Combine(propDir, "فيديو"));
            Directory.CreateDirectory(Path.Combine(propDir, "شركاء"));
            return propDir;
        }

        /// <summary>
        /// Returns the logo path from the first settings row, or an empty string when there is none
        /// or the read fails; the caller still checks File.Exists.
        /// </summary>
        private string GetLogoPath()
        {
            try
            {
                using var db = new SyrotroDbContext();
                var s = db.Settings.FirstOrDefault();
                return s?.LogoPath ?? "";
            }
            catch { return ""; }
        }

        // ── رفع ملف موقع الـ Google Maps (KMZ/KML) ──────────────────────────
        private void UploadKmz(object _)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "اختر ملف موقع Google (KMZ / KML)",
                Filter = "ملفات موقع Google|*.kmz;*.kml"
            };
            if (!dlg.ShowDialog().GetValueOrDefault()) return;

            var orig = dlg.FileName;
            var ext  = System.IO.Path.GetExtension(orig).ToLower();

            // Goes into the files subfolder of the current property folder. For an unsaved
            // property that is the temporary folder, whose paths RenameTempFolder later rewrites.
            var dir = System.IO.Path.Combine(GetPropertyBaseDir(), "ملفات");
            System.IO.Directory.CreateDirectory(dir);

            // الحصول على رقم العقار
            var propId = CurrentProperty?.Id > 0
                ? CurrentProperty.Id.ToString()
                : System.DateTime.Now.ToString("yyyyMMdd_HHmm");

            // The name is fixed per property id, so a new upload replaces the earlier one. An
            // unsaved property uses a minute-resolution timestamp instead, so uploads within the
            // same minute also replace each other.
            var safeName = "موقع_" + propId + ext;
            var dest     = System.IO.Path.Combine(dir, safeName);

            try
            {
                System.IO.File.Copy(orig, dest, true);
                CurrentProperty.KmzFilePath = dest;
                // Raising CurrentProperty makes bindings re-read the entity, and OpenKmzCommand is
                // re-queried so it becomes enabled.
                OnPropertyChanged(nameof(CurrentProperty));
                ((RelayCommand)OpenKmzCommand).RaiseCanExecuteChanged();
                System.Windows.MessageBox.Show(
                    $"✅ تم حفظ ملف الموقع:\n{safeName}",
                    "تم", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    "خطأ في رفع الملف:\n" + ex.Message,
                    "خطأ", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
        }

        // ── فتح ملف الموقع في Google Earth / المتصفح ─────────────────────────
        private void OpenKmz(object _)
        {
            // Repeats the command's check, since the file can vanish after the command was
            // enabled. Otherwise the file is opened with the shell's default handler.
            var path = CurrentProperty?.KmzFilePath;
            if (string.IsNullOrWhiteSpace(path) || !System.IO.File.Exists(path))
            {
                System.Windows.MessageBox.Show("لم يتم رفع ملف الموقع بعد.",
                    "تنبيه", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
                return;
            }
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = true
                });
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("تعذر فتح الملف:\n" + ex.Message, "خطأ");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name when it is omitted; every call in this class passes
        /// it explicitly with nameof.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string n = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));
        }
    }
}
