using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.PasswordPolicy;

/// <summary>
/// The password policy: at least the policy's number of characters (8 unless set), characters of
/// at least its number of character groups (lower case, upper case, digits, others), and a
/// strength score (zxcvbn, 0 to 4) of at least MinimumScore, where words of the user's own inputs
/// (such as the user name) count as easy to guess.
/// </summary>
public class PasswordValidator(GlobalAppSettings appSettings)
{
    public const int MinimumScore = 2;

    public PasswordValidationResult Validate(string? password, string?[] userInputs)
    {
        var snapshot = appSettings.GetSnapshotForGlobalScope();
        var minimumLength = snapshot.GetPasswordPolicyMinLength();
        if (string.IsNullOrEmpty(password) || password.Length < minimumLength)
        {
            return new PasswordValidationResult($"The password must have at least {minimumLength} characters.", false);
        }

        var minimumCharacterGroups = snapshot.GetPasswordPolicyMinCharacterGroups();
        if (GetCharacterGroupCount(password) < minimumCharacterGroups)
        {
            return new PasswordValidationResult($"The password must have characters of at least {minimumCharacterGroups} of these groups: lower case letters, upper case letters, digits, others.", false);
        }

        var result = Zxcvbn.Zxcvbn.MatchPassword(password, userInputs.Where(i => !string.IsNullOrEmpty(i)).ToArray());

        return result.Score < MinimumScore
            ? new PasswordValidationResult($"The password is too easy to guess (cracked in {result.CrackTimeDisplay}).", false)
            : new PasswordValidationResult("The password is strong enough.", true);
    }

    private static int GetCharacterGroupCount(string password)
    {
        return new[] { password.Any(char.IsLower), password.Any(char.IsUpper), password.Any(char.IsDigit), password.Any(c => !char.IsLetterOrDigit(c)) }
            .Count(hasGroup => hasGroup);
    }
}

public record PasswordValidationResult(string Message, bool Success);
