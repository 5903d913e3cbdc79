// Part of the stand-in for the Civic web API: sign-in, first password of a locked account, forgotten password.
using System.Security.Cryptography;
using System.Text;

namespace Civic.Server;

/// <summary>
/// Users are the records with a "username" (contacts for tenants and contractors, systemusers for staff),
/// with "password", "usertype" (Tenant, Contractor or Staff) and "isdisabled" (must set a password first).
/// Names and passwords arrive as Base64 of their UTF-8 text.
/// </summary>
public static class Auth
{
    /// <summary>Digits of a one-time code. The reset page's code box takes 4 characters (ResetPassword.xaml.cs, MaxLength = 4).</summary>
    public const int OtpLength = 4;

    public static void Map(WebApplication app, Store s)
    {
        app.Get(s, "UserLogin", q => Login(s, Text(q["userName"]), Text(q["password"])));
        app.Get(s, "ResetFTPURL", q => FirstPassword(s, Text(q["userName"]), Text(q["password"])));
        app.Get(s, "ForgotPwdAPI", q => SendCode(s, Text(q["email"])));
        app.Get(s, "ValidateOTPAPI", q => CheckCode(s, Text(q["email"]), Text(q["otp"])));
        app.Get(s, "ResetPwdAPI", q => ResetPassword(s, Text(q["email"]), Text(q["password"])));
    }

    static string Text(string? b64)
    {
        try { return Encoding.UTF8.GetString(Convert.FromBase64String((b64 ?? "").Replace(' ', '+'))).Trim(); }
        catch (FormatException) { return ""; }
    }

    static Rec? User(Store s, string name) => name.Length == 0 ? null : s.Records.Values.FirstOrDefault(r =>
        r.S("username") != null && (string.Equals(r.S("username"), name, StringComparison.OrdinalIgnoreCase) || string.Equals(r.S("emailaddress1"), name, StringComparison.OrdinalIgnoreCase)));

    /// <summary>LoginData of a signed-in user: UserId is the contact id (staff: the systemuser id).</summary>
    static object SignedIn(Rec u) => new
    {
        UserId = u.Id, UserName = u.S("username"), Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
        UserType = u.S("usertype") ?? "Tenant", IsDisabled = false,
    };

    /// <summary>LoginData without a UserName: not signed in.</summary>
    static object Refused() => new { IsDisabled = false };

    static object Login(Store s, string name, string password)
    {
        var u = User(s, name);
        if (u == null) return Refused();
        if (u.B("isdisabled")) return new { IsDisabled = true };
        return password.Length > 0 && u.S("password") == password ? SignedIn(u) : Refused();
    }

    /// <summary>ResetFTPURL: a locked account sets its password and is signed in.</summary>
    static object FirstPassword(Store s, string name, string password)
    {
        var u = User(s, name);
        if (u == null || !u.B("isdisabled") || password.Length == 0) return Refused();
        return NewPassword(u, password);
    }

    /// <summary>ForgotPwdAPI: a code for a known e-mail, "sent" by writing it to the console.</summary>
    static object SendCode(Store s, string email)
    {
        if (User(s, email) == null) return new { payload = false, Message = "Unknown e-mail address", StatusCode = 0 };
        var code = RandomNumberGenerator.GetInt32(0, (int)Math.Pow(10, OtpLength)).ToString("D" + OtpLength);
        s.Otps[email] = (code, false);
        Console.WriteLine($"OTP for {email}: {code}");
        return new { payload = true, Message = "OTP sent", StatusCode = 0 };
    }

    static object CheckCode(Store s, string email, string otp)
    {
        if (s.Otps.TryGetValue(email, out var o) && o.Code == otp)
        {
            s.Otps[email] = (o.Code, true);
            return new { payload = true, Message = "OTP valid", StatusCode = 0 };
        }
        return new { payload = false, Message = "Invalid OTP", StatusCode = 1 };
    }

    /// <summary>ResetPwdAPI: only after a validated code; sets the password, unlocks and signs in.</summary>
    static object ResetPassword(Store s, string email, string password)
    {
        var u = User(s, email);
        if (u == null || password.Length == 0 || !s.Otps.TryGetValue(email, out var o) || !o.Valid) return Refused();
        s.Otps.Remove(email);
        return NewPassword(u, password);
    }

    /// <summary>Sets the user's password, unlocks the account and signs the user in.</summary>
    static object NewPassword(Rec u, string password)
    {
        u.F["password"] = password;
        u.F["isdisabled"] = false;
        return SignedIn(u);
    }
}
