/*
 * Backs a property list screen. LoadProperties reads the non-archived properties into
 * _allProperties, and ApplyFilters narrows that list by search text, offer type and property type
 * into the bound Properties collection. Each filter setter reruns ApplyFilters, so changes show
 * without a database round trip. Add, archive and delete each open a short-lived SyrotroDbContext,
 * save, then call LoadProperties. The sale dialog and office authorization window are left to the
 * view through events, and the documents folder comes from settings with a fallback under the
 * application directory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
	public class PropertiesViewModel : INotifyPropertyChanged
	{
		// ===== النصوص والفلتر =====
		public string SearchText
		{
			get => _searchText;
			set
			{
				_searchText = value;
				OnPropertyChanged(nameof(SearchText));
				ApplyFilters();
			}
		}

		/// <summary>
		/// Despite the name, this value is compared against each property's OfferType.
		/// </summary>
		public string SelectedStatusFilter
		{
			get => _selectedStatusFilter;
			set
			{
				_selectedStatusFilter = value;
				OnPropertyChanged(nameof(SelectedStatusFilter));
				ApplyFilters();
			}
		}

		public string SelectedTypeFilter
		{
			get => _selectedTypeFilter;
			set
			{
				_selectedTypeFilter = value;
				OnPropertyChanged(nameof(SelectedTypeFilter));
				ApplyFilters();
			}
		}

		// للتوافق مع View القديم
		public ObservableCollection<Property> PropertiesList
		{
			// This returns the same collection instance as Properties.
			get => Properties;
		}

		// للتوافق مع View القديم
		public string SelectedFilterType
		{
			// This writes the same field as SelectedTypeFilter but raises a change only under its
			// own name.
			get => _selectedTypeFilter;
			set
			{
				_selectedTypeFilter = value;
				OnPropertyChanged(nameof(SelectedFilterType));
				ApplyFilters();
			}
		}

		// ===== الأوامر =====
		public ICommand AddPropertyCommand { get; }
		public ICommand ArchivePropertyCommand { get; }
		public ICommand DeletePropertyCommand { get; }
		public ICommand OpenFolderCommand { get; }
		public ICommand SalePropertyCommand { get; }
		public ICommand OpenDocumentsCommand { get; }     // المستندات
		public ICommand OfficeAuthorizationCommand { get; } // التفويض الإلكتروني

		// ===== البيانات =====
		public ObservableCollection<Property> Properties { get; set; } = new();
		/// <summary>
		/// This is the master list. Properties is rebuilt from it on every filter change, and the
		/// database is read only in LoadProperties.
		/// </summary>
		private List<Property> _allProperties = new();

		public ObservableCollection<string> StatusFilter { get; set; } = new()
		{
			"الكل", "بيع", "إيجار", "استثمار"
		};

		public ObservableCollection<string> TypeFilter { get; set; } = new()
		{
			"الكل", "سكني", "تجاري", "زراعي", "صناعي", "مستودع", "أرض"
		};

		private string _searchText = "";
		private string _selectedStatusFilter = "الكل";
		private string _selectedTypeFilter = "الكل";
		/// <summary>
		/// The form binds to this entity directly. After a successful add it is replaced with a
		/// fresh instance, so the same object is never added twice.
		/// </summary>
		public Property NewProperty { get; set; } = new()
		{
			Type = "سكني",
			OfferType = "بيع"
		};

		public PropertiesViewModel()
		{
			// Only the add command has a can-execute check; the other handlers only check that
			// their parameter is a Property.
			AddPropertyCommand = new RelayCommand(AddProperty, CanAddProperty);
			ArchivePropertyCommand = new RelayCommand(ArchiveProperty);
			DeletePropertyCommand = new RelayCommand(DeleteProperty);
			OpenFolderCommand = new RelayCommand(OpenFolder);
			SalePropertyCommand = new RelayCommand(SaleProperty);
			OpenDocumentsCommand = new RelayCommand(OpenDocuments);
			OfficeAuthorizationCommand = new RelayCommand(OpenOfficeAuthorization);
			LoadProperties();
		}

		public void LoadProperties()
		{
			try
			{
				using var ctx = new SyrotroDbContext();
				// Archived rows stay in the database but never reach this list.
				_allProperties = ctx.Properties.Where(p => !p.IsArchived).ToList();
				ApplyFilters();
			}
			catch (Exception ex)
			{
				MessageBox.Show("خطأ: " + ex.Message, "خطأ",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void ApplyFilters()
		{
			var filtered = _allProperties.AsEnumerable();

			// فلترة بالنص
			if (!string.IsNullOrWhiteSpace(SearchText))
			{
				// Contains is case-sensitive, and null fields count as empty text. The Id is
				// matched as text, so searching 12 matches Ids 12, 112 and 120.
				filtered = filtered.Where(p =>
					(p.City ?? "").Contains(SearchText) ||
					(p.District ?? "").Contains(SearchText) ||
					(p.Type ?? "").Contains(SearchText) ||
					p.Id.ToString().Contains(SearchText));
			}

			// فلترة بالحالة
			if (SelectedStatusFilter != "الكل" && !string.IsNullOrEmpty(SelectedStatusFilter))
			{
				filtered = filtered.Where(p => (p.OfferType ?? "") == SelectedStatusFilter);
			}

			// فلترة بالنوع
			if (SelectedTypeFilter != "الكل" && !string.IsNullOrEmpty(SelectedTypeFilter))
			{
				filtered = filtered.Where(p => (p.Type ?? "") == SelectedTypeFilter);
			}

			// The three filters combine with AND; a sentinel or empty filter value is skipped.
			Properties.Clear();
			foreach (var p in filtered)
				Properties.Add(p);
		}

		private bool CanAddProperty(object parameter)
		{
			// A new property needs a price above zero and a non-blank city.
			return NewProperty.Price > 0 && !string.IsNullOrWhiteSpace(NewProperty.City);
		}

		private void AddProperty(object parameter)
		{
			try
			{
				using var ctx = new SyrotroDbContext();
				ctx.Properties.Add(NewProperty);
				ctx.SaveChanges();
				MessageBox.Show("تم إضافة العقار بنجاح", "نجاح",
					MessageBoxButton.OK, MessageBoxImage.Information);
				// The NewProperty setter raises nothing, so the change is announced by hand to
				// rebind the form.
				NewProperty = new Property { Type = "سكني", OfferType = "بيع" };
				OnPropertyChanged(nameof(NewProperty));
				LoadProperties();
			}
			catch (Exception ex)
			{
				MessageBox.Show("خطأ: " + ex.Message, "خطأ",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void ArchiveProperty(object? parameter)
		{
			if (parameter is not Property p) return;
			var result = MessageBox.Show(
				$"هل أنت متأكد من أرشفة العقار رقم {p.Id}؟",
				"تأكيد الأرشفة",
				MessageBoxButton.YesNo,
				MessageBoxImage.Question);
			if (result != MessageBoxResult.Yes) return;

			try
			{
				using var ctx = new SyrotroDbContext();
				// If the row is already gone nothing is saved, but the list is still reloaded.
				var prop = ctx.Properties.Find(p.Id);
				if (prop != null)
				{
					// This is a soft delete: the row is kept and LoadProperties filters it out.
					prop.IsArchived = true;
					ctx.SaveChanges();
				}
				LoadProperties();
			}
			catch (Exception ex)
			{
				MessageBox.Show("خطأ: " + ex.Message, "خطأ",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// حذف العقار نهائياً.
		/// </summary>
		private void DeleteProperty(object? parameter)
		{
			if (parameter is not Property p) return;
			var result = MessageBox.Show(
				$"هل أنت متأكد من حذف العقار رقم {p.Id} نهائياً؟\nلا يمكن التراجع عن هذا الإجراء.",
				"تأكيد الحذف",
				MessageBoxButton.YesNo,
				MessageBoxImage.Warning);
			if (result != MessageBoxResult.Yes) return;

			try
			{
				using var ctx = new SyrotroDbContext();
				var prop = ctx.Properties.Find(p.Id);
				if (prop != null)
				{
					// This removes the row outright. A SaveChanges failure lands in the catch and
					// leaves the list unchanged.
					ctx.Properties.Remove(prop);
					ctx.SaveChanges();
				}
				LoadProperties();
			}
			catch (Exception ex)
			{
				MessageBox.Show(
					"تعذّر الحذف:\n" + ex.Message,
					"خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		// مجلد العقار هو نفسه مجلد المستندات: {DocumentsBasePath|SYROTRO_Files}\Property_{id}
		private void OpenFolder(object? parameter) => OpenDocuments(parameter);

		/// <summary>
		/// فتح مجلد مستندات العقار في مسار قابل للتخصيص من الإعدادات.
		/// إن لم يكن المسار المخصص متوفراً نستخدم مسار التشغيل الافتراضي basedir.
		/// </summary>
		private void OpenDocuments(object? parameter)
		{
			if (parameter is not Property p) return;
			try
			{
				string baseDir;
				try
				{
					using var ctx = new SyrotroDbContext();
					// Any failure reading the settings falls back to the default folder instead of
					// aborting.
					baseDir = ctx.Settings.FirstOrDefault()?.DocumentsBasePath ?? "";
				}
				catch
				{
					baseDir = "";
				}
				if (string.IsNullOrWhiteSpace(baseDir))
					baseDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SYROTRO_Files");
				string propertyFolder = Path.Combine(baseDir, $"Property_{p.Id}");
				// CreateDirectory does nothing if the folder exists, so the first open creates it
				// and later opens reuse it.
				Directory.CreateDirectory(propertyFolder);
				Process.Start("explorer.exe", propertyFolder);
			}
			catch (Exception ex)
			{
				MessageBox.Show("تعذر فتح مجلد المستندات:\n" + ex.Message,
					"خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// يطلب من الواجهة فتح نافذة التفويض الإلكتروني لهذا العقار.
		/// الـViewModel لا يفتح النوافذ بنفسه: نبث حدثاً تلتقطه الواجهة.
		/// </summary>
		public event Action<Property>? RequestOfficeAuthorization;

		private void OpenOfficeAuthorization(object? parameter)
		{
			if (parameter is not Property p) return;
			// With no subscriber, nothing happens.
			RequestOfficeAuthorization?.Invoke(p);
		}

		// ===== فتح نافذة المبيعات =====
		public event Action<Property>? RequestOpenSaleDialog;

		private void SaleProperty(object? parameter)
		{
			if (parameter is not Property p) return;

			// Only an exact match of SaleStatus blocks the sale dialog.
			if (p.SaleStatus == "مباع")
			{
				MessageBox.Show("هذا العقار تم بيعه مسبقاً.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			RequestOpenSaleDialog?.Invoke(p);
			// The reload runs after the handlers return, so it picks up anything a handler saved
			// before returning.
			LoadProperties();
		}

		public event PropertyChangedEventHandler? PropertyChanged;
		protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
			=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	}
}
