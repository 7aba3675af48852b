// Stands in for the two servers the app calls: the content server (arcontent.example: journal list,
// pictures, asset bundles, favourites table, forgotten password) and the account server
// (auth-server.example: sign-up, sign-in). Requests reach it through http_proxy; accounts are kept in
// memory, seeded from accounts.txt (email password nickname active|inactive favourites...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;

public static class Server
{
    public static WebApplication Create(string[] args)
    {
        WebApplication app = WebApplication.Create(args);
        List<List<string>> accounts = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "accounts.txt"))
            .Select(line => line.Split(' ').ToList()).ToList();
        List<string> Account(int field, string value) => accounts.FirstOrDefault(a => a[field] == value);

        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "content")),
            RequestPath = "/OnlineAR",
            ServeUnknownFileTypes = true
        });

        void Page(string page, Func<Func<string, string>, string> answer)
        {
            app.MapPost("/OnlineAR/PHP/" + page, async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                lock (accounts) return answer(field => form[field].ToString().Trim());
            });
        }

        Page("SignUp.php", form =>
        {
            if (Account(0, form("email")) != null) return "This email is already registered!";
            if (Account(2, form("nickname")) != null) return "This nickname is already taken!";
            accounts.Add(new List<string> { form("email"), form("password"), form("nickname"), "active" });
            return "Your account has been created. You can sign in now.";
        });
        Page("SignIn.php", form =>
        {
            List<string> account = Account(0, form("email"));
            if (account == null || account[1] != form("password")) return "Email or Password field is wrong!";
            return account[3] != "active" ? "Your account is not activated!" : "Welcome:" + account[2];
        });
        Page("LoadTable.php", form => string.Concat((Account(2, form("nickname"))?.Skip(4) ?? new string[0]).Select(name => name + ":")));
        Page("ForgetPassword.php", form => Account(0, form("email")) != null
            ? "A link to reset your password has been sent to your email."
            : "This email is not registered!");
        return app;
    }

    static void Main(string[] args)
    {
        Create(args).Run();
    }
}
