/*
 * Tests for two identity settings, the default password policy and the limit on failed access
 * attempts. Each test builds its own ExampleApp and disposes it, resolving the policy checker or
 * the settings service from that app's services. The policy test checks which rules pass or fail
 * for given passwords. The settings test checks which MaxFailedAccessAttempts values saving
 * accepts and that a refused save leaves the stored value unchanged.
 */
using Briraria.Platform.AppSettings;
using Briraria.Platform.Identity.Localization;
using Briraria.Platform.Identity.Utils.PasswordPolicy;
using Briraria.Platform.Settings.Identity;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Briraria.Platform.Identity.Tests;

public class SettingsTests
{
    [Fact]
    public async Task PasswordPolicyAppliesTheFiveRulesOfTheDefaultPolicy()
    {
        using var app = new ExampleApp();
        var checker = app.Services.GetRequiredService<IPasswordPolicyChecker>();

        // Abcdef1! passes all five rules: eight characters, a digit, a non-alphanumeric character,
        // enough distinct characters, and both letter cases.
        var strong = await checker.CheckPasswordPolicyAsync(new CheckData { NewPassword = "Abcdef1!" });
        var weak = await checker.CheckPasswordPolicyAsync(new CheckData { NewPassword = "aaa" });

        Assert.Equal(5, strong.Count);
        Assert.All(strong, p => Assert.True(p.IsSuccess));
        // aaa fails every rule, and the failures come back in this fixed rule order.
        Assert.Equal(
            [PasswordLengthRule.RuleName, PasswordNumberOfDigitsRule.RuleName, PasswordNumberOfNonAlphanumericRule.RuleName,
                PasswordNumberOfUniqueCharsRule.RuleName, PasswordUpperAndLowercaseRule.RuleName],
            weak.Where(p => !p.IsSuccess).Select(p => p.Name));
        Assert.Contains(weak, p => p.Description == "Длина пароля должна быть не меньше 8 символов");
        // A whitespace-only password throws instead of returning rule results.
        await Assert.ThrowsAsync<BusinessLogicException>(() => checker.CheckPasswordPolicyAsync(new CheckData { NewPassword = " " }));
    }

    [Fact]
    public async Task MaxFailedAccessAttemptsOutsideItsRangeIsRefused()
    {
        using var app = new ExampleApp();
        var settings = app.Services.GetRequiredService<IAppSettingsService>();

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(
            () => settings.SaveAsync(new SystemIdentityCfg { MaxFailedAccessAttempts = 16 }, "Default"));
        Assert.Equal(nameof(CommonErrors.SystemIdentityCfg_InvalidMaxFailedAccessAttempts), refused.Code);
        await Assert.ThrowsAsync<BusinessLogicException>(() => settings.SaveAsync(new SystemIdentityCfg { MaxFailedAccessAttempts = 0 }));
        // The refused saves left the default value of 5 in place.
        Assert.Equal(5, (await settings.GetAsync<SystemIdentityCfg>("Default"))!.MaxFailedAccessAttempts);

        await settings.SaveAsync(new SystemIdentityCfg { MaxFailedAccessAttempts = 15 }, "Default");

        Assert.Equal(15, (await settings.GetAsync<SystemIdentityCfg>("Default"))!.MaxFailedAccessAttempts);
    }
}
