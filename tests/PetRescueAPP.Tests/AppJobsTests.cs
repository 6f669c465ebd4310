using Google.Cloud.Firestore;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PhoneStandIn;
using Xunit;

namespace PetRescueAPP.Tests;

/// <summary>The app's jobs, driven as a person would on the phone stand-in (stubs/Phone).</summary>
public class AppJobsTests
{
    /// <summary>
    /// Every seeded user gets this password, and LoggedIn types it; one test types another to be
    /// refused.
    /// </summary>
    private const string Password = "senha-certa";
    private static readonly FirestoreDb Db = FirestoreDb.Create("your-firebase-project-id");
    /// <summary>
    /// Interlocked.Increment hands out 5001, 5002 and so on: a distinct SQLID per user for the
    /// whole run, since the shared store outlives each test.
    /// </summary>
    private static int _lastSqlId = 5000;
    /// <summary>
    /// xUnit builds a new instance per test, so each test starts with a fresh folder, and its
    /// phones share it as relaunches of one phone.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("phone").FullName;

    private static (string Email, int SqlId) AddUser()
    {
        var user = ($"{Guid.NewGuid():N}@example.com", Interlocked.Increment(ref _lastSqlId));
        // SQLID and role_id go in as ints and are stored as longs. The password is stored in the
        // form SecurityHelper.EncryptString gives, not as typed.
        Db.Collection("userApp").Document().SetAsync(new Dictionary<string, object>
        {
            ["email"] = user.Item1,
            ["is_active"] = true,
            ["password_hash"] = SecurityHelper.EncryptString(Password),
            ["name"] = "Maria Sousa",
            ["role_id"] = 2,
            ["SQLID"] = user.Item2
        }).Wait();
        return user;
    }

    /// <summary>
    /// utilizador holds the owner's SQLID as a string, the value the list filters on; created_at is
    /// the time of this call.
    /// </summary>
    private static void AddOccurrence(string utilizador, string title) =>
        Db.Collection("occurrencesApp").Document().SetAsync(new Dictionary<string, object>
        {
            ["title"] = title,
            ["photo"] = "",
            ["created_at"] = Timestamp.GetCurrentTimestamp(),
            ["utilizador"] = utilizador
        }).Wait();

    private Phone Launch()
    {
        var phone = new Phone(_folder);
        phone.Launch();
        return phone;
    }

    private Phone LoggedIn(string email)
    {
        var phone = Launch();
        phone.Type("entryUsername", email);
        phone.Type("entryPassword", Password);
        phone.Tap("Entrar");
        return phone;
    }

    /// <summary>
    /// Fails unless the current page is Menu, then reads its lblTitulo text.
    /// </summary>
    private static string Greeting(Phone phone) => Assert.IsType<Menu>(phone.CurrentPage).FindByName<Label>("lblTitulo").Text;

    [Fact]
    public void StartShowsLoginAndAStoredSessionGoesStraightToMenu()
    {
        // The first launch has no stored session and shows Login; the relaunch after a login opens
        // Menu with no alert.
        Assert.IsType<Login>(Launch().CurrentPage);
        LoggedIn(AddUser().Email);

        var relaunched = Launch();

        Assert.StartsWith("Bem-vindo MARIA SOUSA", Greeting(relaunched));
        Assert.Empty(relaunched.Alerts);
    }

    [Fact]
    public async Task LogInStoresTheSessionAndGreetsTheUser()
    {
        var user = AddUser();

        var phone = LoggedIn(user.Email);

        // Alerts read "Title: message [button]"; only the login success is expected.
        Assert.Equal(["Sucesso: Login efetuado com sucesso! [OK]"], phone.Alerts);
        Assert.StartsWith("Bem-vindo MARIA SOUSA", Greeting(phone));
        // SessionManager reads SecureStorage, whose default the latest Phone.Launch installed, so
        // these values come from this phone's folder.
        Assert.Equal("Maria Sousa", await SessionManager.GetCurrentUserNameAsync());
        Assert.Equal(user.Email, await SessionManager.GetCurrentUserEmailAsync());
        Assert.Equal(user.SqlId, await SessionManager.GetCurrentUserSqlIdAsync());
        Assert.False(string.IsNullOrEmpty(await SessionManager.GetCurrentUserIdAsync()));
    }

    [Fact]
    public async Task LogInRefusesAnEmptyFieldAndAWrongPassword()
    {
        var phone = Launch();
        phone.Type("entryUsername", AddUser().Email);
        phone.Tap("Entrar");
        phone.Type("entryPassword", "senha-errada");
        phone.Tap("Entrar");

        // The first tap lacks a password and fails the empty-field check; the second has a wrong
        // one and fails the credential check.
        Assert.Equal(["Erro: Por favor, preencha todos os campos. [OK]",
                      "Erro: Nome de utilizador ou palavra-passe inválidos. [OK]"], phone.Alerts);
        Assert.IsType<Login>(phone.CurrentPage);
        Assert.False(await SessionManager.IsSessionActiveAsync());
    }

    [Fact]
    public void RegistrationLinkShowsTheInfoAlert()
    {
        var phone = Launch();

        phone.Tap("Registe-se na WebApp");

        Assert.Equal(["Info: Navegar para a página de Registo. [OK]"], phone.Alerts);
    }

    [Fact]
    public async Task ExitFromMenuAndFromLoginEndsTheSessionAndQuits()
    {
        var fromMenu = LoggedIn(AddUser().Email);
        fromMenu.Tap("Sair");
        Assert.True(fromMenu.QuitRequested);
        Assert.False(await SessionManager.IsSessionActiveAsync());

        LoggedIn(AddUser().Email);
        // The relaunch finds the stored session; Back then leads to Login, where Sair is tried.
        var fromLogin = Launch();
        fromLogin.Back();
        Assert.IsType<Login>(fromLogin.CurrentPage);
        fromLogin.Tap("Sair");

        Assert.True(fromLogin.QuitRequested);
        // All five session keys must be gone after quitting from Login.
        foreach (var key in new[] { "utilizador", "utilizador_id", "utilizador_email", "sql_id", "session_timestamp" })
            Assert.Null(await Microsoft.Maui.Storage.SecureStorage.GetAsync(key));
    }

    [Fact]
    public void MenuButtonsTurnBlackWhilePressedAndOpenTheirPages()
    {
        var phone = LoggedIn(AddUser().Email);
        var colours = new List<Color>();
        // Tap raises Pressed, Released and Clicked in order, so each tap should record black then
        // white.
        foreach (var button in new[] { "btnRegistar", "btnListar" })
            phone.CurrentPage.FindByName<Button>(button).PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Button.TextColor))
                    colours.Add(((Button)sender).TextColor);
            };

        phone.Tap("Registar");
        Assert.IsType<Protegida>(phone.CurrentPage);
        phone.Back();
        phone.Tap("Caixa de Saída");

        Assert.IsType<Listar>(phone.CurrentPage);
        Assert.Equal([Colors.Black, Colors.White, Colors.Black, Colors.White], colours);
    }

    [Fact]
    public async Task RegisterWritesTheOccurrenceForTheSessionUser()
    {
        var user = AddUser();
        var phone = LoggedIn(user.Email);
        phone.Tap("Registar");
        phone.Type("entryDescription", "Cão sozinho na estrada");
        phone.Tap("Registar Ocorrência");
        Assert.IsType<Protegida>(phone.CurrentPage);

        phone.Pick("pickerAnimal", 3);
        phone.Type("entryTitle", "Cão perdido");
        phone.Tap("Registar Ocorrência");

        // Skip(1) passes over the login alert; the first attempt lacks a title and must leave the
        // user on Protegida.
        Assert.Equal(["Erro: Por favor, preencha o título e a descrição da ocorrência. [OK]",
                      "Sucesso: Ocorrência registada com sucesso! [OK]"], phone.Alerts.Skip(1));
        Assert.IsType<Menu>(phone.CurrentPage);
        var stored = Assert.Single((await Db.Collection("occurrencesApp").WhereEqualTo("utilizador", user.SqlId.ToString()).GetSnapshotAsync()).Documents).ToDictionary();
        Assert.Equal(("Cão perdido", "Cão sozinho na estrada", "4", 0.0, "active"),
                     (stored["title"], stored["description"], stored["animal_species_id"], stored["latitude"], stored["status"]));
        Assert.IsType<Timestamp>(stored["created_at"]);
    }

    [Fact]
    public void RegisterWithoutASessionGoesBackToTheFirstPage()
    {
        var phone = LoggedIn(AddUser().Email);
        // The session ends behind the open Menu, so the next tap must find it missing.
        SessionManager.EndSession();

        phone.Tap("Registar");

        Assert.Equal("Erro: Sessão expirada. Por favor, faça login novamente. [OK]", phone.Alerts[^1]);
        Assert.IsType<Login>(phone.CurrentPage);
    }

    [Fact]
    public void ListShowsOwnOccurrencesNewestFirstTenAtATime()
    {
        var user = AddUser();
        // With twelve own occurrences and one from another user, the first page should show 10, a
        // scroll should load the other 2, and the other user's should never appear.
        for (int i = 1; i <= 12; i++)
            AddOccurrence(user.SqlId.ToString(), $"Ocorrência {i}");
        AddOccurrence(AddUser().SqlId.ToString(), "De outra pessoa");
        var phone = LoggedIn(user.Email);

        phone.Tap("Caixa de Saída");
        var list = Assert.IsType<Listar>(phone.CurrentPage);
        Assert.Equal("Minhas Ocorrências (10)", list.Title);
        phone.Scroll();

        Assert.Equal("Minhas Ocorrências (12)", list.Title);
        Assert.Equal(Enumerable.Range(1, 12).Select(i => $"Ocorrência {i}").Order(), list.Ocorrencias.Select(o => o.Title).Order());
        Assert.All(list.Ocorrencias, o => Assert.Equal(user.SqlId.ToString(), o.User));
        Assert.Equal(list.Ocorrencias.Select(o => o.CreatedAt).OrderDescending(), list.Ocorrencias.Select(o => o.CreatedAt));

        // Atualizar should reload from the first page, so the count drops back to 10 and the
        // newest occurrence leads.
        AddOccurrence(user.SqlId.ToString(), "A mais recente");
        phone.Tap("Atualizar");
        Assert.Equal(("Minhas Ocorrências (10)", "A mais recente"), (list.Title, list.Ocorrencias[0].Title));
        Assert.Contains("A mais recente", phone.Screen());
    }

    [Fact]
    public void ListWithNoOccurrencesSaysSo()
    {
        var phone = LoggedIn(AddUser().Email);

        phone.Tap("Caixa de Saída");

        Assert.Equal("Informação: Não foram encontradas ocorrências registadas por si. [OK]", phone.Alerts[^1]);
    }

    [Fact]
    public async Task GetOccurrencesForUserAsyncReturnsOnlyThatUsersOccurrences()
    {
        Launch();
        var (owner, other) = (AddUser().SqlId.ToString(), AddUser().SqlId.ToString());
        AddOccurrence(owner, "Gato no telhado");
        AddOccurrence(other, "Cão no parque");

        var found = await FirebaseService.GetOccurrencesForUserAsync(owner);

        Assert.Equal(["Gato no telhado"], found.Select(o => o.Title));
    }
}
