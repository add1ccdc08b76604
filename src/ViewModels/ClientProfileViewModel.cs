/*
 * Backs a WPF client profile screen. The constructor wires every command and then loads the
 * client's owned and bought properties, contracts, group members, requests, a sales total and a
 * commission total, each through a short-lived SyrotroDbContext. Editing works in two stages.
 * Begin methods copy values from the shared Client object into bindable Edit fields. Save methods
 * write those fields onto a freshly loaded database entity and then copy the saved values back
 * onto Client. Requests use the same pattern through SelectedRequest, whose setter refills the
 * request editor, so the selection decides whether SaveRequest updates a row or creates one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using GaldaTia.Models;
using Microsoft.Win32;

namespace GaldaTia.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand: every setter raises its own name, and the two
    /// edit-mode flags also raise the name of their computed opposite.
    /// </summary>
    public class ClientProfileViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The client object passed in by the caller is never replaced. CommitEdit and SaveGroup
        /// overwrite its fields after a successful save and then raise a change for Client, so
        /// bindings that read its members refresh.
        /// </summary>
        public Client Client { get; }

        private ClientRequest? _selectedRequest;
        /// <summary>
        /// Every assignment refills the request editor fields, including null or the same request.
        /// Unsaved editor text is therefore discarded when the selection changes, and AddNewRequest
        /// relies on this to clear the editor.
        /// </summary>
        public ClientRequest? SelectedRequest
        {
            get => _selectedRequest;
            set
            {
                _selectedRequest = value;
                OnPropertyChanged(nameof(SelectedRequest));
                LoadSelectedRequestIntoEditor();
            }
        }

        private decimal _totalSales;
        /// <summary>
        /// Sum of SoldPrice over the properties where this client is the buyer, set once by
        /// LoadData.
        /// </summary>
        public decimal TotalSales
        {
            get => _totalSales;
            set { _totalSales = value; OnPropertyChanged(nameof(TotalSales)); }
        }

        private decimal _totalCommission;
        /// <summary>
        /// Sum of the treasury amounts matched by the client name in LoadData; 0 when the name is
        /// empty or the query throws.
        /// </summary>
        public decimal TotalCommission
        {
            get => _totalCommission;
            set { _totalCommission = value; OnPropertyChanged(nameof(TotalCommission)); }
        }

        // ── Edit mode ─────────────────────────────────────────
        private bool _isEditing = false;
        /// <summary>
        /// Also raises IsNotEditing, because that property is computed from the same field and has
        /// no setter of its own to announce changes.
        /// </summary>
        public bool IsEditing
        {
            get => _isEditing;
            set { _isEditing = value; OnPropertyChanged(nameof(IsEditing)); OnPropertyChanged(nameof(IsNotEditing)); }
        }
        public bool IsNotEditing => !_isEditing;

        /// <summary>
        /// The client Edit fields are filled by BeginEdit and read only by CommitEdit. Cancelling
        /// leaves their text in place until the next BeginEdit overwrites it.
        /// </summary>
        private string _editName = "";
        public string EditName { get => _editName; set { _editName = value; OnPropertyChanged(nameof(EditName)); } }

        private string _editMobile = "";
        public string EditMobile { get => _editMobile; set { _editMobile = value; OnPropertyChanged(nameof(EditMobile)); } }

        private string _editIdentity = "";
        public string EditIdentity { get => _editIdentity; set { _editIdentity = value; OnPropertyChanged(nameof(EditIdentity)); } }

        private string _editAddress = "";
        public string EditAddress { get => _editAddress; set { _editAddress = value; OnPropertyChanged(nameof(EditAddress)); } }

        private string _editRole = "";
        public string EditRole { get => _editRole; set { _editRole = value; OnPropertyChanged(nameof(EditRole)); } }

        /// <summary>
        /// Holds free text, not a number. It maps to MaxFinancialCapacity, the same column that the
        /// group editor's EditGroupCapacity writes.
        /// </summary>
        private string _editCapacity = "";
        public string EditCapacity { get => _editCapacity; set { _editCapacity = value; OnPropertyChanged(nameof(EditCapacity)); } }

        private string _editLocation = "";
        public string EditLocation { get => _editLocation; set { _editLocation = value; OnPropertyChanged(nameof(EditLocation)); } }
        // ─────────────────────────────────────────────────────

        // ── Group fields ──────────────────────────────────────
        public bool IsGroup => Client?.IsGroup ?? false;

        /// <summary>
        /// Scratch member bound to the add form. AddMember copies it into a new entity and then
        /// replaces it with a fresh empty instance, which clears the form.
        /// </summary>
        private ClientGroupMember _newMember = new();
        public ICommand SaveMemberCommand { get; }
        public ICommand AddMemberCommand { get; }
        public ICommand DeleteMemberCommand { get; }
        public ICommand UploadMemberIdentityCommand { get; }
        public ICommand EditClientCommand { get; }
        public ICommand SaveClientCommand { get; }
        public ICommand CancelEditCommand { get; }
        public ICommand SaveGroupCommand { get; }
        public ICommand AddNewRequestCommand { get; }
        public ICommand SaveRequestCommand { get; }
        public ICommand DeleteRequestCommand { get; }
        public ICommand OpenMatchesCommand { get; }

        public ClientGroupMember NewMember
        {
            get => _newMember;
            set { _newMember = value; OnPropertyChanged(nameof(NewMember)); }
        }

        /// <summary>
        /// These get-only collections are filled by LoadData without being cleared first, which
        /// stays correct only because LoadData runs once, from the constructor. ClientRequests is
        /// the exception: it is cleared and refilled after each request save or delete.
        /// </summary>
        public ObservableCollection<PropertyClientLink> Properties { get; } = new();
        public ObservableCollection<Contract> Contracts { get; } = new();
        public ObservableCollection<ClientRequest> ClientRequests { get; } = new();
        public ObservableCollection<ClientGroupMember> GroupMembers { get; } = new();

        /// <summary>
        /// Fixed option lists exposed for binding. AddMember and SaveMember store whatever Role
        /// text they receive and do not check it against these lists.
        /// </summary>
        public List<string> MemberRoles { get; } = new()
        {
            "وكيل قانوني", "وارث", "شريك", "ابن", "بنت", "زوج", "زوجة",
            "والد", "والدة", "أخ", "أخت", "ولي أمر", "وصي", "مُفوَّض"
        };

        public List<string> GroupRoles { get; } = new()
        {
            "بائع", "مشتري", "مستأجر", "مؤجر", "ورثة", "شركاء", "ملاك", "مستثمرون"
        };


        /// <summary>
        /// LoadData runs last and catches its own errors, so construction finishes with every
        /// command set even when the database cannot be read.
        /// </summary>
        public ClientProfileViewModel(Client client)
        {
            Client = client;
            SaveMemberCommand = new RelayCommand(SaveMember);
            AddMemberCommand = new RelayCommand(_ => AddMember());
            DeleteMemberCommand = new RelayCommand(DeleteMember);
            UploadMemberIdentityCommand = new RelayCommand(UploadMemberIdentity);
            SaveGroupCommand = new RelayCommand(_ => SaveGroup());
            EditClientCommand = new RelayCommand(_ => BeginEdit());
            SaveClientCommand = new RelayCommand(_ => CommitEdit());
            // Cancelling only hides the editor; Client was never changed during editing, so
            // nothing needs rolling back.
            CancelEditCommand = new RelayCommand(_ => IsEditing = false);
            BeginGroupEditCommand = new RelayCommand(_ => InitGroupEdit());
            CancelGroupEditCommand = new RelayCommand(_ => IsEditingGroup = false);
            AddNewRequestCommand = new RelayCommand(_ => AddNewRequest());
            SaveRequestCommand = new RelayCommand(_ => SaveRequest());
            DeleteRequestCommand = new RelayCommand(_ => DeleteRequest());
            OpenMatchesCommand = new RelayCommand(_ => OpenMatches());
            LoadData();
        }

        #region طلبات العميل

        /// <summary>
        /// These initial values match the defaults that LoadSelectedRequestIntoEditor restores when
        /// no request is selected.
        /// </summary>
        private string _editRequestType = "شراء";
        public string EditRequestType
        {
            get => _editRequestType;
            set { _editRequestType = value; OnPropertyChanged(nameof(EditRequestType)); }
        }

        private string _editPropertyType = "";
        public string EditPropertyType
        {
            get => _editPropertyType;
            set { _editPropertyType = value; OnPropertyChanged(nameof(EditPropertyType)); }
        }

        private string _editCity = "";
        public string EditCity
        {
            get => _editCity;
            set { _editCity = value; OnPropertyChanged(nameof(EditCity)); }
        }

        private string _editDistrictsText = "";
        public string EditDistrictsText
        {
            get => _editDistrictsText;
            set { _editDistrictsText = value; OnPropertyChanged(nameof(EditDistrictsText)); }
        }

        private string _editFurnishingStatus = "غير مفروش";
        public string EditFurnishingStatus
        {
            get => _editFurnishingStatus;
            set { _editFurnishingStatus = value; OnPropertyChanged(nameof(EditFurnishingStatus)); }
        }

        private string _editNotes = "";
        public string EditNotes
        {
            get => _editNotes;
            set { _editNotes = value; OnPropertyChanged(nameof(EditNotes)); }
        }

        /// <summary>
        /// Budgets and room counts are held as text so the editor can accept any input. SaveRequest
        /// parses them, and text that fails to parse becomes 0.
        /// </summary>
        private string _editMinBudget = "0";
        public string EditMinBudget
        {
            get => _editMinBudget;
            set { _editMinBudget = value; OnPropertyChanged(nameof(EditMinBudget)); }
        }

        private string _editMaxBudget = "0";
        public string EditMaxBudget
        {
            get => _editMaxBudget;
            set { _editMaxBudget = value; OnPropertyChanged(nameof(EditMaxBudget)); }
        }

        private string _editMinRooms = "0";
        public string EditMinRooms
        {
            get => _editMinRooms;
            set { _editMinRooms = value; OnPropertyChanged(nameof(EditMinRooms)); }
        }

        private string _editMaxRooms = "0";
        public string EditMaxRooms
        {
            get => _editMaxRooms;
            set { _editMaxRooms = value; OnPropertyChanged(nameof(EditMaxRooms)); }
        }

        /// <summary>
        /// Takes the caller's context so that SaveRequest and DeleteRequest can reload through the
        /// context they just saved with. The ordering puts active requests first, newest first
        /// within each group.
        /// </summary>
        private void LoadClientRequests(SyrotroDbContext db)
        {
            ClientRequests.Clear();

            var list = db.ClientRequests
                .Where(r => r.ClientId == Client.Id)
                .OrderByDescending(r => r.IsActive)
                .ThenByDescending(r => r.CreatedAt)
                .ToList();

            foreach (var r in list)
            {
                // District is overwritten in memory with all districts joined by the Arabic comma,
                // so ["A","B"] gives "A، B". This is list display text and is not saved here.
                if (r.Districts.Count > 0)
                    r.District = string.Join("، ", r.Districts);
                ClientRequests.Add(r);
            }

            // Setting SelectedRequest refills the editor; an empty list gives null and therefore
            // the blank defaults.
            SelectedRequest = ClientRequests.FirstOrDefault();
        }

        private void LoadSelectedRequestIntoEditor()
        {
            var r = SelectedRequest;
            // Null stands for a new, unsaved request, so the editor shows the same defaults as the
            // field initializers.
            if (r == null)
            {
                EditRequestType = "شراء";
                EditPropertyType = "";
                EditCity = "";
                EditDistrictsText = "";
                EditFurnishingStatus = "غير مفروش";
                EditNotes = "";
                EditMinBudget = "0";
                EditMaxBudget = "0";
                EditMinRooms = "0";
                EditMaxRooms = "0";
                return;
            }

            EditRequestType = r.RequestType ?? "شراء";
            EditPropertyType = r.PropertyType ?? "";
            EditCity = r.City ?? "";
            // Prefers the Districts list joined with a plain comma, and falls back to the single
            // District text when the list is empty. SaveRequest splits on ',', '،' and ';', so
            // either separator reads back the same way.
            EditDistrictsText = r.Districts.Count > 0 ? string.Join(",", r.Districts) : (r.District ?? "");
            EditFurnishingStatus = r.FurnishingStatus ?? "غير مفروش";
            EditNotes = r.Notes ?? "";

            // "0.##" drops trailing zeros: 150000.50 shows as "150000.5" and 200000 shows as
            // "200000".
            EditMinBudget = r.MinBudget.ToString("0.##");
            EditMaxBudget = r.MaxBudget.ToString("0.##");
            EditMinRooms = r.MinRooms.ToString();
            EditMaxRooms = r.MaxRooms.ToString();
        }

        /// <summary>
        /// Clearing the selection resets the editor through the SelectedRequest setter, and
        /// SaveRequest then treats the null selection as a new request.
        /// </summary>
        private void AddNewRequest()
        {
            SelectedRequest = null;
        }

        private void SaveRequest()
        {
            try
            {
                // City is the only required field; every other field falls back to a default or to
                // 0.
                if (string.IsNullOrWhiteSpace(EditCity))
                {
                    MessageBox.Show("المدينة إلزامية في الطلب.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The TryParse results are not checked, so empty or invalid text leaves the out
                // value at 0; "abc" saves as 0.
                decimal.TryParse(EditMinBudget, out var minB);
                decimal.TryParse(EditMaxBudget, out var maxB);
                int.TryParse(EditMinRooms, out var minR);
                int.TryParse(EditMaxRooms, out var maxR);

                // Worked example: "A، B,A; C" splits into "A", " B", "A", " C", trims to A, B, A,
                // C, and Distinct keeps A, B, C. Blank pieces between adjacent separators are
                // dropped.
                var districts = (EditDistrictsText ?? "")
                    .Split(new[] { ',', '،', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .Distinct()
                    .ToList();

                // The list is stored as a JSON array string, for example ["A","B","C"], in
                // DistrictsJson.
                string districtsJson = System.Text.Json.JsonSerializer.Serialize(districts);

                using var db = new SyrotroDbContext();
                // Runs the same schema call that LoadData makes at start, here on the context used
                // for the write.
                db.ApplySafeAlterTables();

                ClientRequest entity;
                // Id 0 means the selected request was never saved, so it is treated like no
                // selection. A new row is created with the client id, the current local time and
                // IsActive set to true.
                if (SelectedRequest is null || SelectedRequest.Id == 0)
                {
                    entity = new ClientRequest
                    {
                        ClientId = Client.Id,
                        CreatedAt = DateTime.Now,
                        IsActive = true
                    };
                    db.ClientRequests.Add(entity);
                }
                else
                {
                    entity = db.ClientRequests.Find(SelectedRequest.Id)!;
                    // If no row with that Id exists, the method returns without saving or showing
                    // a message.
                    if (entity == null) return;
                }

                entity.RequestType = (EditRequestType ?? "شراء").Trim();
                entity.PropertyType = (EditPropertyType ?? "").Trim();
                entity.City = (EditCity ?? "").Trim();
                entity.DistrictsJson = districtsJson;
                // District keeps the first parsed district; when nothing parses, it stores the
                // trimmed raw text instead.
                entity.District = districts.Count > 0 ? districts[0] : (EditDistrictsText ?? "").Trim();
                entity.FurnishingStatus = (EditFurnishingStatus ?? "غير مفروش").Trim();
                // Negative input is clamped: "-3" rooms saves as 0, and a budget of "-500" saves
                // as 0.
                entity.MinRooms = Math.Max(0, minR);
                entity.MaxRooms = Math.Max(0, maxR);
                entity.MinBudget = Math.Max(0, minB);
                entity.MaxBudget = Math.Max(0, maxB);
                entity.Notes = (EditNotes ?? "").Trim();

                // After SaveChanges a newly added entity carries its database-assigned Id, which
                // the reselect below uses.
                db.SaveChanges();

                // Reloading rebuilds the list in its sorted order. The reselect then finds the
                // saved row by Id, so the editor shows the stored values, trimmed and clamped.
                LoadClientRequests(db);
                SelectedRequest = ClientRequests.FirstOrDefault(r => r.Id == entity.Id);

                MessageBox.Show("✅ تم حفظ الطلب.", "تم", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DeleteRequest()
        {
            // Unsaved selections and an empty selection are rejected before the confirmation
            // prompt appears.
            if (SelectedRequest is null || SelectedRequest.Id == 0)
            {
                MessageBox.Show("اختر طلبًا للحذف.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var ok = MessageBox.Show("هل تريد حذف هذا الطلب؟", "تأكيد", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (ok != MessageBoxResult.Yes) return;

            try
            {
                using var db = new SyrotroDbContext();
                // A missing row is not treated as an error: the list is still reloaded and the
                // success message still shows.
                var entity = db.ClientRequests.Find(SelectedRequest.Id);
                if (entity != null)
                {
                    db.ClientRequests.Remove(entity);
                    db.SaveChanges();
                }

                // Reloading selects the first remaining request, or clears the editor when none
                // remain.
                LoadClientRequests(db);
                MessageBox.Show("✅ تم حذف الطلب.", "تم", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenMatches()
        {
            if (SelectedRequest is null || SelectedRequest.Id == 0)
            {
                MessageBox.Show("اختر طلبًا ثم اضغط مطابقة.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // The window receives the selected ClientRequest object itself, as loaded into
                // ClientRequests.
                var w = new Views.ClientRequestMatchesWindow(SelectedRequest);
                // The owner is whichever application window is active; it is null when none is
                // active or there is no current Application.
                w.Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
                // ShowDialog blocks until the matches window closes.
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        /// <summary>
        /// Copies the current Client values into the editor fields, turning null into empty text,
        /// and then switches to edit mode.
        /// </summary>
        private void BeginEdit()
        {
            EditName = Client.Name ?? "";
            EditMobile = Client.Mobile ?? "";
            EditIdentity = Client.IdentityNumber ?? "";
            EditAddress = Client.Address ?? "";
            EditRole = Client.Role ?? "";
            EditCapacity = Client.MaxFinancialCapacity ?? "";
            EditLocation = Client.LocationLink ?? "";
            IsEditing = true;
        }

        /// <summary>
        /// Writes through a fresh context keyed by Client.Id, so the edit lands on the stored row.
        /// Values are copied back to Client only after SaveChanges succeeds, so a failed save
        /// leaves Client unchanged and edit mode on.
        /// </summary>
        private void CommitEdit()
        {
            try
            {
                using var db = new SyrotroDbContext();
                var entity = db.Clients.Find(Client.Id);
                // When no row exists for this Id, the method ends silently and edit mode stays on.
                if (entity == null) return;
                entity.Name = EditName.Trim();
                entity.Mobile = EditMobile.Trim();
                entity.IdentityNumber = EditIdentity.Trim();
                entity.Address = EditAddress.Trim();
                entity.Role = EditRole.Trim();
                entity.MaxFinancialCapacity = EditCapacity.Trim();
                entity.LocationLink = EditLocation.Trim();
                db.SaveChanges();

                // sync back
                Client.Name = entity.Name;
                Client.Mobile = entity.Mobile;
                Client.IdentityNumber = entity.IdentityNumber;
                Client.Address = entity.Address;
                Client.Role = entity.Role;
                Client.MaxFinancialCapacity = entity.MaxFinancialCapacity;
                Client.LocationLink = entity.LocationLink;
                // Raising Client, rather than each member, is what tells bindings on Client.Name
                // and the others to re-read; the Client instance itself stays the same.
                OnPropertyChanged(nameof(Client));

                IsEditing = false;
                MessageBox.Show("✅ تم حفظ بيانات العميل بنجاح.", "تم الحفظ", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs once, from the constructor. Contracts, members, commission and requests each have
        /// their own try, so a failure in one leaves it empty or 0 while the others still load. A
        /// failure in the property queries reaches the outer catch and shows an error.
        /// </summary>
        private void LoadData()
        {
            // Ensure DB schema is safe for older databases (missing columns / tables)
            try
            {
                using var schemaDb = new SyrotroDbContext();
                // Errors here are swallowed so that loading continues with whatever schema exists.
                schemaDb.ApplySafeAlterTables();
            }
            catch { }

            try
            {
                using var db = new SyrotroDbContext();
                var id = Client.Id;

                // A client who is both owner and buyer of the same property gets two entries, one
                // per role. Each link gets a role label, plus a default sale status when
                // SaleStatus is null.
                var owned = db.Properties.Where(p => p.OwnerClientId == id).ToList();
                foreach (var p in owned)
                    Properties.Add(new PropertyClientLink { Property = p, Role = "مالك / بائع", SaleStatus = p.SaleStatus ?? "متاح" });

                var bought = db.Properties.Where(p => p.BuyerClientId == id).ToList();
                foreach (var p in bought)
                    Properties.Add(new PropertyClientLink { Property = p, Role = "مشتري", SaleStatus = p.SaleStatus ?? "مباع" });

                // Load contracts and group members (guarded — tables might not exist in old DB)
                try
                {
                    var contracts = db.Contracts.Where(c => c.ClientId == id).ToList();
                    foreach (var c in contracts) Contracts.Add(c);
                }
                catch { }

                try
                {
                    // IsAgent maps to 0, so agents come first; ties are broken by Id.
                    var members = db.ClientGroupMembers.Where(m => m.ClientId == id).OrderBy(m => m.IsAgent ? 0 : 1).ThenBy(m => m.Id).ToList();
                    foreach (var m in members) GroupMembers.Add(m);
                }
                catch { }

                // Sums SoldPrice over the bought list already in memory, so no second query is
                // made; an empty list gives 0.
                TotalSales = bought.Sum(p => p.SoldPrice);

                try
                {
                    // اسم العميل في خانة الطرف من الوصف ("— الاسم —" في السند، "— الاسم" آخر وصف العمولة)
                    var name = Client.Name ?? "";
                    // For the name "X", a description containing "— X —" or ending in "— X" is
                    // counted, while one ending in "— XY" is not. An empty name gives 0 without
                    // querying.
                    TotalCommission = name.Length == 0 ? 0 : db.TreasuryTransactions
                        .Where(t => t.Description != null && (t.Description.Contains("— " + name + " —") || t.Description.EndsWith("— " + name)))
                        .Sum(t => t.Amount);
                }
                catch { TotalCommission = 0; }

                // LoadClientRequests also sets SelectedRequest, which fills the request editor.
                try { LoadClientRequests(db); } catch { }
            }
            catch (Exception ex)
            {
                MessageBox.Show("تعذّر تحميل بيانات العميل:\n" + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The parameter is the member object from the bound row. Its fields, as edited in the
        /// view, are copied onto a freshly loaded entity, and MemberCode, IsAgent and ClientId are
        /// left untouched. Parameters that are null or not a member are ignored.
        /// </summary>
        private void SaveMember(object? param)
        {
            if (param is not ClientGroupMember member) return;
            try
            {
                using var db = new SyrotroDbContext();
                var entity = db.ClientGroupMembers.Find(member.Id);
                // A member with no stored row ends the method without a message.
                if (entity == null) return;
                entity.Name = member.Name?.Trim() ?? "";
                entity.FamilyName = member.FamilyName?.Trim() ?? "";
                entity.FatherName = member.FatherName?.Trim() ?? "";
                entity.MotherName = member.MotherName?.Trim() ?? "";
                entity.BirthDate = member.BirthDate?.Trim() ?? "";
                entity.IdentityNumber = member.IdentityNumber?.Trim() ?? "";
                entity.Mobile = member.Mobile?.Trim() ?? "";
                entity.Role = member.Role?.Trim() ?? "";
                entity.SharePercentage = member.SharePercentage;
                entity.Address = member.Address?.Trim() ?? "";
                db.SaveChanges();
                MessageBox.Show("✅ تم حفظ بيانات العضو.", "تم", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AddMember()
        {
            if (string.IsNullOrWhiteSpace(NewMember.Name))
            {
                MessageBox.Show("يجب إدخال اسم العضو على الأقل.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                using var db = new SyrotroDbContext();
                // Codes are "M" plus a two-digit number, so count 0 gives M01. The loop skips
                // codes already taken: with members holding M01, M02 and M04, count starts at 3,
                // M04 is taken so count becomes 4, and the new code is M05.
                var count = db.ClientGroupMembers.Count(m => m.ClientId == Client.Id);
                while (db.ClientGroupMembers.Any(m => m.ClientId == Client.Id && m.MemberCode == $"M{count + 1:00}")) count++;
                // Agents always get "AGT", whatever number was computed.
                var code = NewMember.IsAgent ? "AGT" : $"M{count + 1:00}";
                var newEntry = new ClientGroupMember
                {
                    ClientId = Client.Id,
                    MemberCode = code,
                    IsAgent = NewMember.IsAgent,
                    Name = NewMember.Name?.Trim() ?? "",
                    FamilyName = NewMember.FamilyName?.Trim() ?? "",
                    FatherName = NewMember.FatherName?.Trim() ?? "",
                    MotherName = NewMember.MotherName?.Trim() ?? "",
                    BirthDate = NewMember.BirthDate?.Trim() ?? "",
                    IdentityNumber = NewMember.IdentityNumber?.Trim() ?? "",
                    Mobile = NewMember.Mobile?.Trim() ?? "",
                    Role = NewMember.Role?.Trim() ?? "",
                    SharePercentage = NewMember.SharePercentage,
                    Address = NewMember.Address?.Trim() ?? ""
                };
                db.ClientGroupMembers.Add(newEntry);
                db.SaveChanges();
                // The saved entity, now carrying its Id, is appended to the list without a reload,
                // so it appears at the end even when it is an agent.
                GroupMembers.Add(newEntry);
                NewMember = new ClientGroupMember();
                MessageBox.Show("✅ تمت إضافة العضو بنجاح.", "تم", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DeleteMember(object? param)
        {
            if (param is not ClientGroupMember member) return;
            var result = MessageBox.Show($"هل تريد حذف العضو '{member.Name}'؟", "تأكيد الحذف", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result != MessageBoxResult.Yes) return;
            try
            {
                using var db = new SyrotroDbContext();
                var entity = db.ClientGroupMembers.Find(member.Id);
                if (entity != null) { db.ClientGroupMembers.Remove(entity); db.SaveChanges(); }
                // The member is removed from the list even when no database row was found.
                GroupMembers.Remove(member);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ── Group edit ─────────────────────────────────────────
        private string _editGroupName = "";
        /// <summary>
        /// The group edit fields follow the same copy-in, save, copy-back pattern as the client
        /// editor.
        /// </summary>
        public string EditGroupName { get => _editGroupName; set { _editGroupName = value; OnPropertyChanged(nameof(EditGroupName)); } }

        private string _editGroupRole = "";
        public string EditGroupRole { get => _editGroupRole; set { _editGroupRole = value; OnPropertyChanged(nameof(EditGroupRole)); } }

        private string _editGroupCapacity = "";
        public string EditGroupCapacity { get => _editGroupCapacity; set { _editGroupCapacity = value; OnPropertyChanged(nameof(EditGroupCapacity)); } }

        private bool _isEditingGroup = false;
        /// <summary>
        /// Also raises IsNotEditingGroup, for the same reason as IsEditing.
        /// </summary>
        public bool IsEditingGroup { get => _isEditingGroup; set { _isEditingGroup = value; OnPropertyChanged(nameof(IsEditingGroup)); OnPropertyChanged(nameof(IsNotEditingGroup)); } }
        public bool IsNotEditingGroup => !_isEditingGroup;

        public ICommand BeginGroupEditCommand { get; }
        public ICommand CancelGroupEditCommand { get; }

        private void InitGroupEdit()
        {
            EditGroupName = Client.GroupName ?? "";
            EditGroupRole = Client.GroupRole ?? "";
            // Group capacity reads MaxFinancialCapacity, so it shows and overwrites the same value
            // as the client editor's capacity field.
            EditGroupCapacity = Client.MaxFinancialCapacity ?? "";
            IsEditingGroup = true;
        }

        private void SaveGroup()
        {
            try
            {
                using var db = new SyrotroDbContext();
                var entity = db.Clients.Find(Client.Id);
                if (entity == null) return;
                entity.GroupName = EditGroupName.Trim();
                entity.GroupRole = EditGroupRole.Trim();
                entity.MaxFinancialCapacity = EditGroupCapacity.Trim();
                // Client is updated only after a successful save, and is then announced as a
                // whole.
                db.SaveChanges();
                Client.GroupName = entity.GroupName;
                Client.GroupRole = entity.GroupRole;
                Client.MaxFinancialCapacity = entity.MaxFinancialCapacity;
                OnPropertyChanged(nameof(Client));
                IsEditingGroup = false;
                MessageBox.Show("✅ تم حفظ بيانات المجموعة بنجاح.", "تم الحفظ", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copies the chosen file into ClientImages under the application base folder. It then
        /// stores the new path on the member's database row and on the bound member object.
        /// </summary>
        private void UploadMemberIdentity(object? param)
        {
            if (param is not ClientGroupMember member) return;
            try
            {
                var dlg = new Microsoft.Win32.OpenFileDialog
                {
                    Title = "اختر صورة بطاقة الهوية",
                    Filter = "صور|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.webp|الكل|*.*"
                };
                if (dlg.ShowDialog() != true) return;
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClientImages");
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(dir);
                var ext = Path.GetExtension(dlg.FileName);
                // The name depends only on the member Id and the file extension: member 7 with
                // photo.png becomes member_7_id.png. A later upload with the same extension
                // overwrites that file, because File.Copy is called with overwrite set to true.
                var dest = Path.Combine(dir, $"member_{member.Id}_id{ext}");
                File.Copy(dlg.FileName, dest, true);
                using var db = new SyrotroDbContext();
                var entity = db.ClientGroupMembers.Find(member.Id);
                // Setting member.IdentityImagePath updates the bound object directly, so the list
                // shows the new path without a reload.
                if (entity != null) { entity.IdentityImagePath = dest; db.SaveChanges(); member.IdentityImagePath = dest; OnPropertyChanged(nameof(GroupMembers)); }
                MessageBox.Show("✅ تم رفع صورة الهوية بنجاح.", "تم", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Every caller here passes its name explicitly with nameof; CallerMemberName only fills in
        /// the name when none is given.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
