/*
 * Account request failure that also records whether the stored session is no longer valid and
 * whether the challenge should be retried.
 */
using System;

public sealed class AccountRequestException : InvalidOperationException
{
    public bool SessionInvalid { get; private set; }
    public bool RetryChallenge { get; private set; }

    public AccountRequestException(
        string message, bool sessionInvalid, bool retryChallenge)
        : base(message)
    {
        SessionInvalid = sessionInvalid;
        RetryChallenge = retryChallenge;
    }
}
