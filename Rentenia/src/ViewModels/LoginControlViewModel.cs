using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Rentenia.Models.Data;
using Rentenia.Utility;

namespace Rentenia.ViewModels;

/// <summary>
/// Backs the login overlay: the login call, the tip under the boxes, the caps-lock hint and the
/// boxes' backgrounds while they have the keyboard focus.
/// </summary>
public class LoginControlViewModel : ObservableObject
{
    private static readonly Brush FocusedBackground = Brushes.White;
    private static readonly Brush UnfocusedBackground = Brushes.WhiteSmoke;

    private readonly IServerHandler _serverHandler;
    private readonly ILogger _logger;
    private Visibility _capsLockVisibility = Visibility.Hidden;
    private string _loginTip = string.Empty;
    private Brush _userNameBoxBackground = UnfocusedBackground;
    private Brush _passwordBoxBackground = UnfocusedBackground;

    public LoginControlViewModel(IServerHandler serverHandler, ILogger logger)
    {
        _serverHandler = serverHandler;
        _logger = logger;
    }

    public Visibility CapsLockVisibility
    {
        get => _capsLockVisibility;
        set => SetProperty(ref _capsLockVisibility, value);
    }

    public string LoginTip
    {
        get => _loginTip;
        set => SetProperty(ref _loginTip, value);
    }

    public Brush UserNameBoxBackground
    {
        get => _userNameBoxBackground;
        private set => SetProperty(ref _userNameBoxBackground, value);
    }

    public Brush PasswordBoxBackground
    {
        get => _passwordBoxBackground;
        private set => SetProperty(ref _passwordBoxBackground, value);
    }

    /// <summary>
    /// The server handler answers "" on success and the failure's text otherwise; a null answer
    /// (a text missing from the string table) is a failure too. The main window follows
    /// IServerHandler.IsLoggedIn, so only the tip is set here.
    /// </summary>
    public async Task Login(string userName, string password)
    {
        _logger.LogInformation("Logging in as {user}", userName);
        LoginTip = string.Empty;
        var message = await _serverHandler.Login(userName, password);
        LoginTip = message ?? RenteniaUtility.GetResourceByResourceKey("LoginError");
    }

    public void UpdatePasswordBoxBackgroundColor(bool focused)
    {
        PasswordBoxBackground = focused ? FocusedBackground : UnfocusedBackground;
    }

    public void UpdateUserNameBoxBackgroundColor(bool focused)
    {
        UserNameBoxBackground = focused ? FocusedBackground : UnfocusedBackground;
    }
}
