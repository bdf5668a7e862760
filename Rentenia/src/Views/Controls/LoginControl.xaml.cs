/*
 * Login form code-behind that prefills the saved user name, forwards credentials to
 * LoginControlViewModel, and relays focus and Caps Lock state for styling. Two fixed password
 * texts toggle developer mode instead of logging in. Real logins run on a background task while
 * the password box is cleared and the user name is saved at once.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Rentenia.Properties;
using Rentenia.ViewModels;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace Rentenia.Views.Controls;

public partial class LoginControl
{
    private readonly LoginControlViewModel _viewModel;
    
    public LoginControl()
    {
        InitializeComponent();
        // Prefills the last user name stored by Login.
        UserNameTextBox.Text = Settings.Default.DefaultUserName;
        
        _viewModel = ActivatorUtilities.CreateInstance<LoginControlViewModel>(ServiceProviderFactory.ServiceProvider);
        DataContext = _viewModel;
    }
    
    private void LoginButtonClick(object sender, RoutedEventArgs e)
    {
        Login();
    }
    
    private void PasswordBoxKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            Login();
        }
    }

    public void UpdateCapsLockOnState() // 大寫鍵：會隨著這個狀態而改變
    {
        // Hidden rather than Collapsed keeps the indicator's layout space.
        _viewModel.CapsLockVisibility = Console.CapsLock ? Visibility.Visible : Visibility.Hidden;
    }

    private void Login()
    {
        // An exact match on either phrase flips the setting and echoes it as the tip without
        // attempting a login.
        switch (PasswordBox.Password)
        {
            // 啟用/關閉 "DeveloperMode"
            case "DeveloperMode On":
                Settings.Default.DeveloperMode = true;
                _viewModel.LoginTip = PasswordBox.Password;
                break;
            case "DeveloperMode Off":
                Settings.Default.DeveloperMode = false;
                _viewModel.LoginTip = PasswordBox.Password;
                break;
            default:
                
                // Values are copied on the UI thread first because WPF controls cannot be read
                // from the Task.Run thread and the box is cleared right after.
                var userName = UserNameTextBox.Text.Trim();
                var password = PasswordBox.Password;
                
                _ = Task.Run(() => _viewModel.Login(userName, password)); // 執行異步的登入操作
                
                PasswordBox.Clear(); // 安全性: 把輸入過的 PasswordBox 清空
                
                // Saved immediately, before the background login has finished.
                Settings.Default.DefaultUserName = userName;             // 儲存 UserName
                
                break;
        }
    }

    private void PasswordBoxIsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // NewValue carries the new focused state as a boxed bool.
        _viewModel.UpdatePasswordBoxBackgroundColor((bool)e.NewValue);
    }

    private void UserNameBoxIsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        _viewModel.UpdateUserNameBoxBackgroundColor((bool)e.NewValue);
    }
}
