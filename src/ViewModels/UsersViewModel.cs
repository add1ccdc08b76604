/*
 * Keeps a bound list of all user entities and a NewUser form object. AddUser saves the form and
 * DeleteUser removes a passed user; each opens its own SyrotroDbContext and then reloads the full
 * list. The password is typed into NewUser.PasswordHash as plain text and replaced with its hash
 * just before saving, which is why CanAddUser checks that field.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    public class UsersViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<User> Users { get; set; }
        public User NewUser { get; set; }
        
        public ICommand AddUserCommand { get; }
        public ICommand DeleteUserCommand { get; }

        public UsersViewModel()
        {
            Users = new ObservableCollection<User>();
            NewUser = new User();
            
            AddUserCommand = new RelayCommand(AddUser, CanAddUser);
            DeleteUserCommand = new RelayCommand(DeleteUser, null);

            LoadUsers();
        }

        public void LoadUsers()
        {
            // The query runs before Clear, so a failing query leaves the current list in place;
            // exceptions are not caught in this method.
            using var dbContext = new SyrotroDbContext();
            var allUsers = dbContext.Users.ToList();
            Users.Clear();
            foreach (var u in allUsers)
            {
                Users.Add(u);
            }
        }

        /// <summary>
        /// Name, password text and permissions must all be non-blank. The entity is saved as
        /// entered, with no role tag or branch segment added.
        /// </summary>
        private bool CanAddUser(object? parameter)
        {
            return !string.IsNullOrWhiteSpace(NewUser.Name) && 
                   !string.IsNullOrWhiteSpace(NewUser.PasswordHash) && 
                   !string.IsNullOrWhiteSpace(NewUser.Permissions);
        }

        private void AddUser(object? parameter)
        {
            // Same activation check and warning as UserManagementViewModel.DemoRefusesAddingUsers,
            // written inline.
            if (!App.IsAppActivated)
            {
                MessageBox.Show("عذراً، إضافة الموظفين غير متاحة في النسخة التجريبية (Demo). الرجاء تفعيل البرنامج.", "تنبيه الحماية", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            using var dbContext = new SyrotroDbContext();
            
            // A null password is hashed as an empty string.
            NewUser.PasswordHash = GaldaTia.Services.PasswordHasher.Hash(NewUser.PasswordHash ?? "");
            
            dbContext.Users.Add(NewUser);
            dbContext.SaveChanges();
            
            MessageBox.Show("تم إضافة الموظف/الأدمن بنجاح", "نجاح", MessageBoxButton.OK, MessageBoxImage.Information);
            
            // NewUser has no notifying setter, so its change is raised by hand to move the form
            // bindings to the fresh object.
            NewUser = new User();
            OnPropertyChanged(nameof(NewUser));
            LoadUsers();
        }

        private void DeleteUser(object? parameter)
        {
            var user = parameter as User;
            if (user != null)
            {
                var result = MessageBox.Show($"هل أنت متأكد من حذف الموظف {user.Name}؟", "تأكيد الحذف", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    using var dbContext = new SyrotroDbContext();
                    // The user is looked up again by Id in this context instead of removing the
                    // passed object, which this context does not track.
                    var userToDelete = dbContext.Users.FirstOrDefault(x => x.Id == user.Id);
                    if (userToDelete != null)
                    {
                        dbContext.Users.Remove(userToDelete);
                        dbContext.SaveChanges();
                    }
                    // The list reloads whether or not the row was found.
                    LoadUsers();
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
