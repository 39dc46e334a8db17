using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sellerix.Storage.Branching.Api;
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.DAL;
using Sellerix.Storage.DAL.Entities;
using Sellerix.Storage.Interfaces;
using Xunit;

namespace Sellerix.Storage.Branching.Api.Tests;

/// <summary>
/// The library's caller: its own resolvers, configuration and HttpContext, on a temporary SQLite
/// database. The tests stay in this one class, which xunit runs in order, because the static
/// StorageLogic keeps the options of the last provider built.
/// </summary>
public class StorageBranchingApiTests : IDisposable
{
    private const long UserId = 7;
    private readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"storage-{Guid.NewGuid():N}.db");
    private readonly ServiceProvider _provider;

    private class DefaultBranchResolver : IDefaultBranchResolver
    {
        public Task<int> ResolveAsync(CancellationToken cancellationToken) => Task.FromResult(2);
    }

    private class UserBranchResolver : IUserBranchResolver
    {
        public Task<int> ResolveAsync(int? storedBranchId, long userId, string? branchTags, CancellationToken cancellationToken)
            => Task.FromResult(branchTags == "beta" ? 2 : storedBranchId ?? 1);
    }

    public StorageBranchingApiTests()
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:Storage"] = $"Data Source={_dbPath};Pooling=False",
            ["Storage:NotSyncGrids:0"] = "hidden",
        }).Build();
        var services = new ServiceCollection();
        services.AddApiStorageBranching<DefaultBranchResolver, UserBranchResolver>(config);
        _provider = services.BuildServiceProvider();

        using var scope = _provider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<StorageDbContext>();
        db.Database.EnsureCreated();
        db.Branches.AddRange(
            new Branch { Id = 1, Name = "main", Tags = "eu", IsActive = true, Version = 3 },
            new Branch { Id = 2, Name = "beta", Tags = "beta", IsActive = true, Version = 5 },
            new Branch { Id = 3, Name = "a-deleted", IsActive = true, DeletedAt = DateTime.UtcNow },
            new Branch { Id = 4, Name = "a-inactive" });
        db.StorageItems.AddRange(
            new StorageItem { BranchId = 1, Id = 10, Grid = "units", Version = 0, Data = "a"u8.ToArray() },
            new StorageItem { BranchId = 1, Id = 11, Grid = "units", Version = 3, Data = "b"u8.ToArray() },
            new StorageItem { BranchId = 1, Id = 12, Grid = "hidden", Version = 3, Data = "c"u8.ToArray() },
            new StorageItem { BranchId = 2, Id = 10, Grid = "units", Version = 5, Data = "d"u8.ToArray() });
        db.SaveChanges();
    }

    public void Dispose()
    {
        _provider.Dispose();
        File.Delete(_dbPath);
    }

    private static ClaimsPrincipal SignedIn(params Claim[] claims)
        => new(new ClaimsIdentity(claims.Prepend(new Claim(ClaimTypes.NameIdentifier, $"{UserId}")), "test"));

    private static string Text(Dictionary<long, byte[]>? items)
        => items == null ? "null" : string.Join(",", items.OrderBy(x => x.Key).Select(x => $"{x.Key}={Encoding.UTF8.GetString(x.Value)}"));

    /// <summary>
    /// Signs the user in on branch 1 and gives the signed-in principal. The caller puts it on the
    /// request itself: an HttpContext set inside an async method does not flow back out of it.
    /// </summary>
    private async Task<ClaimsPrincipal> SignInAsync(IServiceScope scope)
    {
        var (_, (branchClaim, deviceTokenClaim)) = await scope.ServiceProvider
            .GetRequiredService<IStorageOnApiAuthenticateHandler>().HandleAsync(UserId, "dev", null, default);
        return SignedIn(branchClaim, deviceTokenClaim);
    }

    private static ClaimsPrincipal Request(IServiceScope scope, ClaimsPrincipal user)
    {
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = user };
        return user;
    }

    [Fact]
    public async Task SignIn_StoresResolvedBranchAndSetsContext()
    {
        using var scope = _provider.CreateScope();
        var handler = scope.ServiceProvider.GetRequiredService<IStorageOnApiAuthenticateHandler>();
        var repository = scope.ServiceProvider.GetRequiredService<IStorageBranchRepositoryService>();

        var (branchId, (branchClaim, deviceTokenClaim)) = await handler.HandleAsync(UserId, "dev", null, default);
        Assert.Equal((1, "Branch", "1", "DeviceToken", "dev"), (branchId, branchClaim.Type, branchClaim.Value, deviceTokenClaim.Type, deviceTokenClaim.Value));
        Assert.Equal(1, await repository.FindBranchIdAsync(UserId, default));
        var context = scope.ServiceProvider.GetRequiredService<IStorageContext>();
        Assert.Equal((1, 3), (context.BranchId, context.BranchVersion));

        // A changed branch is stored again.
        Assert.Equal(2, (await handler.HandleAsync(UserId, "dev", "beta", default)).branchId);
        Assert.Equal(2, await repository.FindBranchIdAsync(UserId, default));
    }

    [Fact]
    public async Task Request_SetsUserContextDefaultContextOrThrowsOnBadClaims()
    {
        using var scope = _provider.CreateScope();
        var handler = scope.ServiceProvider.GetRequiredService<IStorageOnApiRequestHandler>();

        Request(scope, await SignInAsync(scope));
        var context = await handler.HandleAsync(default);
        Assert.Equal((1, 3), (context.BranchId, context.BranchVersion));

        Request(scope, new ClaimsPrincipal(new ClaimsIdentity()));
        context = await handler.HandleAsync(default);
        Assert.Equal((2, 5), (context.BranchId, context.BranchVersion));

        Request(scope, SignedIn(new Claim("DeviceToken", "dev")));
        var error = await Assert.ThrowsAsync<Exception>(() => handler.HandleAsync(default));
        Assert.Contains("User claim by key='Branch' not set", error.Message);
    }

    [Fact]
    public async Task Sync_SendsChangedItemsAndRecordsDeviceVersion()
    {
        using (var scope = _provider.CreateScope())
        {
            Request(scope, await SignInAsync(scope));
            await scope.ServiceProvider.GetRequiredService<IStorageOnApiRequestHandler>().HandleAsync(default);
            var handler = scope.ServiceProvider.GetRequiredService<IStorageOnApiSyncStorageHandler>();

            var (items, version) = await handler.HandleAsync(1, default);
            Assert.Equal(("11=b", 3), (Text(items), version));
            // A version newer than the branch's is synced from 0; a current one gets nothing.
            Assert.Equal("10=a,11=b", Text((await handler.HandleAsync(12, default)).Item1));
            (items, version) = await handler.HandleAsync(3, default);
            Assert.Equal(("null", 3), (Text(items), version));

            var db = scope.ServiceProvider.GetRequiredService<StorageDbContext>();
            (await db.Branches.FindAsync(1))!.Version = 4;
            await db.SaveChangesAsync();
        }

        // The next request sees the version the device received, not the branch's newer one.
        using (var scope = _provider.CreateScope())
        {
            Request(scope, await SignInAsync(scope));
            var context = await scope.ServiceProvider.GetRequiredService<IStorageOnApiRequestHandler>().HandleAsync(default);
            Assert.Equal((1, 3), (context.BranchId, context.BranchVersion));
        }
    }

    [Fact]
    public async Task BranchList_GivesActiveUndeletedBranchesByName()
    {
        using var scope = _provider.CreateScope();
        var branches = await scope.ServiceProvider.GetRequiredService<IStorageOnApiStorageBranchHandler>().GetBranchesAsync(default);
        Assert.Equal(["2 beta beta", "1 main eu"], branches.Select(x => $"{x.BranchId} {x.BranchName} {x.BranchTags}"));
    }

    [Fact]
    public async Task BranchData_GivesWholeStorageWithoutNotSyncedGrids()
    {
        using var scope = _provider.CreateScope();
        var (items, version) = await scope.ServiceProvider.GetRequiredService<IStorageOnApiStorageBranchHandler>().GetDataAsync(1, default);
        Assert.Equal(("10=a,11=b", 3), (Text(items), version));
    }

    [Fact]
    public async Task LegacySignIn_StoresResolvedBranchAndSetsContext()
    {
        using var scope = _provider.CreateScope();
        var (branchId, (branchClaim, deviceTokenClaim)) = await scope.ServiceProvider
            .GetRequiredService<IStorageBranchingOnApiAuthenticateHandler>().HandleAsync(UserId, "dev", "beta", default);

        Assert.Equal((2, "2", "dev"), (branchId, branchClaim.Value, deviceTokenClaim.Value));
        Assert.Equal(2, await scope.ServiceProvider.GetRequiredService<IStorageBranchRepositoryService>().FindBranchIdAsync(UserId, default));
        Assert.Equal(2, scope.ServiceProvider.GetRequiredService<IStorageContext>().BranchId);
    }

    [Fact]
    public async Task LegacyRequest_SetsUserContextDefaultContextOrThrowsOnBadClaims()
    {
        using var scope = _provider.CreateScope();
        var handler = scope.ServiceProvider.GetRequiredService<IStorageBranchingOnApiRequestHandler>();
        var context = scope.ServiceProvider.GetRequiredService<IStorageContext>();

        await handler.HandleAsync(UserId, SignedIn(new Claim("Branch", "1"), new Claim("DeviceToken", "dev")), default);
        Assert.Equal((1, 3), (context.BranchId, context.BranchVersion));

        await handler.HandleAsync(0, new ClaimsPrincipal(new ClaimsIdentity()), default);
        Assert.Equal((2, 5), (context.BranchId, context.BranchVersion));

        var error = await Assert.ThrowsAsync<Exception>(
            () => handler.HandleAsync(UserId, SignedIn(new Claim("Branch", "1"), new Claim("DeviceToken", "")), default));
        Assert.Contains("Cannot parse deviceToken", error.Message);
    }

    [Fact]
    public async Task LegacySync_SendsChangedItemsAndRecordsDeviceVersion()
    {
        using var scope = _provider.CreateScope();
        var principal = Request(scope, await SignInAsync(scope));
        await scope.ServiceProvider.GetRequiredService<IStorageBranchingOnApiRequestHandler>().HandleAsync(UserId, principal, default);

        var (items, version) = await scope.ServiceProvider.GetRequiredService<IStorageBranchingOnApiSyncStorageHandler>()
            .HandleAsync(UserId, 1, principal, default);

        Assert.Equal(("11=b", 3), (Text(items), version));
        // The recorded version counts only on the branch it was received on.
        var repository = scope.ServiceProvider.GetRequiredService<IStorageBranchRepositoryService>();
        Assert.Equal((3, 0), (await repository.GetUserDeviceBranchVersionAsync(1, UserId, "dev", default),
            await repository.GetUserDeviceBranchVersionAsync(2, UserId, "dev", default)));
    }

    [Fact]
    public async Task LegacyBranches_ListAndData()
    {
        using var scope = _provider.CreateScope();
        var handler = scope.ServiceProvider.GetRequiredService<IStorageBranchingOnApiStorageBranchHandler>();

        Assert.Equal(["beta", "main"], (await handler.GetBranchesAsync(default)).Select(x => x.BranchName));
        var (items, version) = await handler.GetDataAsync(1, default);
        Assert.Equal(("10=a,11=b", 3), (Text(items), version));
    }

    [Theory]
    [InlineData(null, "1", "dev", "NameIdentifier")]
    [InlineData("7", null, "dev", "key='Branch' not set")]
    [InlineData("7", "main", "dev", "Cannot parse branchId")]
    [InlineData("7", "1", null, "key='DeviceToken' not set")]
    [InlineData("7", "1", "", "Cannot parse deviceToken")]
    public void ClaimService_RejectsMissingOrBadClaims(string? userId, string? branch, string? deviceToken, string message)
    {
        var claims = new List<Claim>();
        if (userId != null) claims.Add(new Claim(ClaimTypes.NameIdentifier, userId));
        if (branch != null) claims.Add(new Claim("Branch", branch));
        if (deviceToken != null) claims.Add(new Claim("DeviceToken", deviceToken));

        var valid = _provider.GetRequiredService<IStorageClaimService>()
            .Validate(new ClaimsPrincipal(new ClaimsIdentity(claims, "test")), out _, out _, out _, out var errorMessage);

        Assert.False(valid);
        Assert.Contains(message, errorMessage);
    }
}
