/*
 * Wraps the API client's login-related calls and turns each raw LoginResult into an AuthResult for
 * the caller. Login, two-factor submission, session refresh and single sign-on polling each pass
 * their result through CreateDeviceAuthResult, so device-registration states come back with their
 * own status, and any other status not handled earlier is reported as Success with disk size and
 * folder depth. A TwoFactorRequired login hands back a TotpToken that the caller must pass to
 * SendTwoFactorCodeAsync with the code. Apart from cancellation in WaitSingleSignOnAsync, each
 * exception is rethrown as AuthResult.LoginFailedException, with a fixed message string for known
 * cases or the original message otherwise.
 */
using R3;

namespace DriveV4.Core
{
    /// <summary>
    /// API を通した認証を行うサービス
    /// </summary>
    public class AuthService : IAuthService
    {
        /// <summary>
        /// Set once in the constructor and shared by every method below; all network work goes
        /// through it.
        /// </summary>
        IApiClient _apiService;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="apiService">HTTP サーバーAPIを扱うサービス</param>
        public AuthService(IApiClient apiService)
        {
            _apiService = apiService;
        }

        /// <summary>
        /// ログインする
        /// </summary>
        /// <param name="domain">ドメイン</param>
        /// <param name="loginId">ログインID</param>
        /// <param name="password">ログインパスワード</param>
        /// <param name="cancellationToken">キャンセルトークン</param>
        /// <returns>ログイン処理の結果</returns>
        public async Task<AuthResult> LoginAsync(
            string domain, string loginId, string password, CancellationToken cancellationToken = default)
        {
            try
            {
                // The client's result is checked in a fixed order: the two-factor challenge first,
                // then the device states, and only after both is it treated as success.
                var result = await _apiService.LoginAsync(domain, loginId, password, cancellationToken);
                // A two-factor challenge returns only the status and the TotpToken, with no disk
                // size or login ID, because the login is not finished until SendTwoFactorCodeAsync
                // succeeds.
                if (result.LoginStatus is LoginStatus.TwoFactorRequired)
                {
                    return await Task.FromResult(new AuthResult()
                    {
                        LoginStatus = LoginStatus.TwoFactorRequired,
                        TotpToken = result.TotpToken
                    });
                }

                // A non-null result means the device is not registered, rejected, pending or
                // stopped, and it is returned in place of a success.
                var deviceResult = CreateDeviceAuthResult(result);
                if (deviceResult is not null)
                {
                    return deviceResult;
                }

                // Any status that reaches this point is reported as Success, carrying disk size,
                // login ID and folder depth from the client.
                return await Task.FromResult(new AuthResult()
                {
                    LoginStatus = LoginStatus.Success,
                    DiskSize = result.DiskSize,
                    LoginId = result.LoginId,
                    MaxFolderDepth = result.MaxFolderDepth
                });
            }
            catch (LoginForbiddenException)
            {
                // The two specific catches must stay above catch (Exception), which would
                // otherwise wrap these exceptions with their own message instead of the fixed
                // strings.
                throw new AuthResult.LoginFailedException("Message_AccountNotInitialized");
            }
            catch (TwoFactorAuthenticationRequiredException)
            {
                throw new AuthResult.LoginFailedException(
                    "Message_TwoFactorAuthenticationRequired");
            }
            catch (Exception ex)
            {
                // Every other failure, cancellation included, becomes LoginFailedException with
                // the original message, so callers need to catch only that one type.
                throw new AuthResult.LoginFailedException(ex.Message);
            }
        }

        /// <summary>
        /// ログアウトする
        /// </summary>
        /// <param name="cancellationToken">キャンセルトークン</param>
        public async Task<AuthResult> LogoutAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                await _apiService.LogoutAsync(cancellationToken);
                // Logout returns no data; Success here only means the client call finished without
                // throwing.
                return await Task.FromResult(new AuthResult()
                {
                    LoginStatus = LoginStatus.Success,
                });
            }
            catch (Exception ex)
            {
                throw new AuthResult.LoginFailedException(ex.Message);
            }
        }

        /// <summary>
        /// 認証済みクッキーのセッションを延長する
        /// </summary>
        /// <param name="cancellationToken">キャンセルトークン</param>
        /// <returns>認証結果</returns>
        public async Task<AuthResult> RefreshAsync(
            CancellationToken cancellationToken = default)
        {
            try
            {
                var result = await _apiService.RefreshAsync(cancellationToken);
                var deviceResult = CreateDeviceAuthResult(result);
                if (deviceResult is not null)
                {
                    return deviceResult;
                }

                // Unlike the login paths, the refreshed result does not copy LoginId, so it stays
                // null in the returned AuthResult.
                return await Task.FromResult(new AuthResult()
                {
                    LoginStatus = LoginStatus.Success,
                    DiskSize = result.DiskSize,
                    MaxFolderDepth = result.MaxFolderDepth
                });
            }
            catch (Exception ex)
            {
                throw new AuthResult.LoginFailedException(ex.Message);
            }
        }

        /// <summary>
        /// トークンを送信する
        /// </summary>
        /// <param name="twoFactorType">2段階認証の種類</param>
        /// <param name="code">認証コード</param>
        /// <param name="totpToken">TOTPトークン</param>
        /// <param name="cancellationToken">キャンセルトークン</param>
        /// <returns>認証結果</returns>
        public async Task<AuthResult> SendTwoFactorCodeAsync(
            TwoFactorType twoFactorType, string code, string totpToken, CancellationToken cancellationToken = default)
        {
            try
            {
                // The totpToken is the one returned by an earlier TwoFactorRequired login; the
                // result then goes through the same device check as a normal login.
                var result = await _apiService.SendTwoFactorCodeAsync(
                    twoFactorType, code, totpToken, cancellationToken);

                var deviceResult = CreateDeviceAuthResult(result);
                if (deviceResult is not null)
                {
                    return deviceResult;
                }

                return await Task.FromResult(new AuthResult()
                {
                    LoginStatus = LoginStatus.Success,
                    DiskSize = result.DiskSize,
                    LoginId = result.LoginId,
                    MaxFolderDepth = result.MaxFolderDepth
                });
            }
            catch (LoginForbiddenException)
            {
                // A forbidden response gets the same message string as in LoginAsync.
                throw new AuthResult.LoginFailedException("Message_AccountNotInitialized");
            }
            catch (Exception ex)
            {
                throw new AuthResult.LoginFailedException(ex.Message);
            }
        }

        /// <summary>
        /// シングルサインオンで認証開始により、待機する
        /// </summary>
        /// <param name="sessionId">セッションID</param>
        /// <param name="cancellationToken">キャンセルトークン</param>
        /// <returns>認証結果</returns>
        public async Task<AuthResult> WaitSingleSignOnAsync(
            string sessionId, CancellationToken cancellationToken = default)
        {
            try
            {
                // Polls PollingSingleSignOn on ticks 3 seconds apart, at most 60 times (60 × 3 s =
                // 180 s); SkipWhile drops results still in SingleSignOnProcessing, and FirstAsync
                // takes the first result with any other status and stops the polling.
                var result = await Observable.Interval(TimeSpan.FromSeconds(3))
                    .Take(60) // タイムアウトは3分
                    .SelectAwait(async (_, ct) =>
                    {
                        var result = await _apiService.PollingSingleSignOn(sessionId, ct);
                        return result;
                    })
                    .SkipWhile(r => r.LoginStatus == LoginStatus.SingleSignOnProcessing)
                    .FirstAsync(cancellationToken);

                // A failed single sign-on is turned into LoginForbiddenException so the catch
                // below reports it with the same message string as a forbidden login.
                if (result.LoginStatus is LoginStatus.SingleSignOnFailed)
                {
                    throw new LoginForbiddenException();
                }

                var deviceResult = CreateDeviceAuthResult(result);
                if (deviceResult is not null)
                {
                    return deviceResult;
                }

                return new AuthResult()
                {
                    LoginStatus = LoginStatus.Success,
                    DiskSize = result.DiskSize,
                    LoginId = result.LoginId,
                    MaxFolderDepth = result.MaxFolderDepth
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown unchanged; this catch must stay above catch
                // (Exception), which would otherwise wrap it.
                throw;
            }
            catch (LoginForbiddenException)
            {
                throw new AuthResult.LoginFailedException("Message_AccountNotInitialized");
            }
            catch (Exception ex)
            {
                // Any other error, including one from FirstAsync when the polls run out without a
                // final status, surfaces as LoginFailedException with its message.
                throw new AuthResult.LoginFailedException(ex.Message);
            }
        }

        /// <summary>
        /// デバイス認証の結果から <see cref="AuthResult"/> を生成する
        /// </summary>
        /// <param name="result">ログイン結果</param>
        /// <returns>デバイス認証の場合は <see cref="AuthResult"/>、それ以外は null</returns>
        private static AuthResult? CreateDeviceAuthResult(LoginResult result)
        {
            // Only DeviceNotRegistered and DeviceRejected pass the application token and rejection
            // reason on; DevicePending and DeviceStopped carry just the status, and any other
            // status gives null so the caller builds its own result.
            return result.LoginStatus switch
            {
                LoginStatus.DeviceNotRegistered or LoginStatus.DeviceRejected => new AuthResult()
                {
                    LoginStatus = result.LoginStatus,
                    DeviceApplicationToken = result.DeviceApplicationToken,
                    RejectionReason = result.RejectionReason
                },
                LoginStatus.DevicePending => new AuthResult()
                {
                    LoginStatus = LoginStatus.DevicePending
                },
                LoginStatus.DeviceStopped => new AuthResult()
                {
                    LoginStatus = LoginStatus.DeviceStopped
                },
                _ => null
            };
        }

        /// <summary>
        /// デバイス登録申請を送信する
        /// </summary>
        /// <param name="deviceApplicationToken">デバイス登録申請トークン</param>
        /// <param name="message">申請メッセージ</param>
        /// <param name="cancellationToken">キャンセルトークン</param>
        /// <returns>デバイス登録申請の送信結果</returns>
        public async Task<DeviceApplicationResult> SendDeviceApplicationAsync(
            string deviceApplicationToken, string message, CancellationToken cancellationToken = default)
        {
            try
            {
                var result = await _apiService.SendDeviceApplicationAsync(
                    deviceApplicationToken, message, cancellationToken);

                // Only the device token is copied from the client's response.
                return new DeviceApplicationResult()
                {
                    DeviceToken = result.DeviceToken
                };
            }
            catch (DeviceApplicationInvalidInputException)
            {
                // Invalid input gets its own message string; every other failure, cancellation
                // included, is reported with one general message and the original error is
                // dropped.
                throw new AuthResult.LoginFailedException("Message_DeviceApplicationInvalidInput");
            }
            catch (Exception)
            {
                throw new AuthResult.LoginFailedException("Message_DeviceApplicationFailed");
            }
        }
    }
}
