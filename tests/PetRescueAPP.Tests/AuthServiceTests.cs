/*
 * Checks how AuthService signs users in against the "userApp" Firestore collection. Each test
 * seeds documents through AddUser, with the password stored as the output of
 * SecurityHelper.EncryptString, then calls AuthenticateUserAsync and checks the returned user or
 * null. The tests expect spaces around the typed email to be ignored and a stored email wrapped in
 * quotes to still match. A wrong password, an inactive account or an unknown email must each give
 * null.
 */
using Google.Cloud.Firestore;
using PetRescueAPP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PetRescueAPP.Tests;

public class AuthServiceTests
{
    private readonly FirestoreDb _db = FirestoreDb.Create("auth-tests");
    private readonly AuthService _auth;

    public AuthServiceTests() => _auth = new AuthService(_db);

    private Task AddUser(string email, string password, bool active) =>
        _db.Collection("userApp").Document().SetAsync(new Dictionary<string, object>
        {
            ["email"] = email,
            ["is_active"] = active,
            ["password_hash"] = SecurityHelper.EncryptString(password),
            ["name"] = "Ana",
            ["role_id"] = 2,
            ["SQLID"] = 41
        });

    [Fact]
    public async Task RightPasswordGivesTheUsersData()
    {
        await AddUser("ana@example.com", "segredo", true);

        var user = await _auth.AuthenticateUserAsync(" ana@example.com ", "segredo");

        Assert.Equal(("Ana", "ana@example.com", 2, 41), (user.Name, user.Email, user.RoleId, user.SqlId));
        Assert.False(string.IsNullOrEmpty(user.UserId));
    }

    [Fact]
    public async Task WrongPasswordInactiveAccountAndUnknownEmailAreRefused()
    {
        await AddUser("bruno@example.com", "certa", true);
        await AddUser("carla@example.com", "certa", false);

        Assert.Null(await _auth.AuthenticateUserAsync("bruno@example.com", "errada"));
        Assert.Null(await _auth.AuthenticateUserAsync("carla@example.com", "certa"));
        Assert.Null(await _auth.AuthenticateUserAsync("ninguem@example.com", "certa"));
    }

    [Fact]
    public async Task EmailStoredInQuotesIsFound()
    {
        await AddUser("\"dora@example.com\"", "chave", true);

        var user = await _auth.AuthenticateUserAsync("dora@example.com", "chave");

        Assert.Equal("\"dora@example.com\"", user?.Email);
    }
}
