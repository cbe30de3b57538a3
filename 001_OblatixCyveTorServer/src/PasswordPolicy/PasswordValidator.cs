namespace Oblatix.CyveTor.Server.PasswordPolicy;

/// <summary>
/// The password policy: at least MinimumLength characters and a strength score (zxcvbn, 0 to 4)
/// of at least MinimumScore, where words of the user's own inputs (such as the user name) count
/// as easy to guess.
/// </summary>
public class PasswordValidator
{
    public const int MinimumLength = 8;
    public const int MinimumScore = 2;

    public PasswordValidationResult Validate(string? password, string?[] userInputs)
    {
        if (string.IsNullOrEmpty(password) || password.Length < MinimumLength)
        {
            return new PasswordValidationResult($"The password must have at least {MinimumLength} characters.", false);
        }

        var result = Zxcvbn.Zxcvbn.MatchPassword(password, userInputs.Where(i => !string.IsNullOrEmpty(i)).ToArray());

        return result.Score < MinimumScore
            ? new PasswordValidationResult($"The password is too easy to guess (cracked in {result.CrackTimeDisplay}).", false)
            : new PasswordValidationResult("The password is strong enough.", true);
    }
}

public record PasswordValidationResult(string Message, bool Success);
