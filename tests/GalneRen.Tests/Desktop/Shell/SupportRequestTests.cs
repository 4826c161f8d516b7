/*
 * Runs the support dialogue end to end: a SupportViewModel built over a temporary store, a fixed
 * technical context and a real HTTP sender aimed at the class fixture's server. OpenAsync stores
 * one case alias and fills in a bug report. Each test then sets only the description, so the alias
 * check alone decides whether CheckAsync moves on to review.
 */
using GalneRen.Core.Domain;
using GalneRen.Core.Support;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Infrastructure.Security;
using GalneRen.Tests.Infrastructure;
using GalneRen.Tests.Servers;

namespace GalneRen.Tests.Desktop.Shell;

/// <summary>The support dialogue: checked against the stored names, then sent to the organisation's stand-in.</summary>
public sealed class SupportRequestTests(StandIn server) : IClassFixture<StandIn>, IAsyncLifetime
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own temporary store,
    /// which DisposeAsync disposes.
    /// </summary>
    private readonly TempStore _temp = new();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _temp.DisposeAsync();

    /// <summary>The app's technical context, as the running desktop reports it.</summary>
    private sealed class Context : ISupportContextSource
    {
        public bool IsAllowed => true;
        public string AccountEmail => "fachkraft@example.org";
        public string Culture => "de";
        public Task<SupportRequestContext> BuildAsync(CancellationToken ct = default) =>
            Task.FromResult(new SupportRequestContext { ProductVersion = "1.0.0", Platform = "linux", Culture = "de" });
    }

    private async Task<SupportViewModel> OpenAsync()
    {
        var store = await _temp.OpenAsync();
        await store.Cases.UpsertAsync(new Case { Alias = "Familie Brandtner" });
        // The sender's target comes from this process-wide environment variable, set to the
        // fixture's OrgUrl.
        Environment.SetEnvironmentVariable(SupportRequestSender.EnvironmentVariable, server.OrgUrl.ToString());
        var vm = new SupportViewModel(new LocalProtectedTermSource(store), new Context(),
            new SupportRequestSender(new HttpClient()));
        vm.Choose(SupportRequestKind.Bug);
        vm.RequestTitle = "Export bleibt hängen";
        vm.Steps = "Bericht öffnen, PDF wählen";
        vm.Expected = "Die Datei wird gespeichert";
        return vm;
    }

    [Fact]
    public async Task A_request_naming_a_stored_family_is_held_back_on_the_form()
    {
        var vm = await OpenAsync();
        vm.Description = "Bei Familie Brandtner hängt der Export.";

        // The description repeats the stored alias, so the check must keep the form open with a
        // message and produce no draft.
        await vm.CheckAsync();

        Assert.True(vm.IsForm);
        Assert.True(vm.HasMessage);
        Assert.Null(vm.Draft);
    }

    [Fact]
    public async Task A_checked_request_reaches_the_server_and_comes_back_with_its_reference()
    {
        var vm = await OpenAsync();
        vm.Description = "Beim Export eines Berichts als PDF passiert nichts.";

        await vm.CheckAsync();
        Assert.True(vm.IsReview);
        Assert.NotEmpty(vm.TechnicalFields);

        // The request is sent only after CheckAsync reached review; the result must show the
        // server's reference and offer no way back.
        await vm.SendAsync();

        Assert.True(vm.IsResult);
        Assert.True(vm.IsSent);
        Assert.False(vm.CanGoBack);
        Assert.Contains(vm.Reference, vm.ResultText);
    }
}
