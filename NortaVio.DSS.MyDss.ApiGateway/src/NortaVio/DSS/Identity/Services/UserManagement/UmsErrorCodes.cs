/*
 * User management error codes with implicit values counting from 0, so inserting or reordering
 * members changes every later number. Through ToErrorCode, KinitAlreadyUsed becomes
 * kinit_already_used.
 */
namespace NortaVio.DSS.Identity.Services.UserManagement
{
	public enum UmsErrorCodes
	{
		AccessDenied,
		UserNotFound,
		TokenNotFound,
		TransactionNotFound,
		WrongOperation,
		InternalError,
		InvalidIdentifiers,
		InvalidIssuer,
		InvalidGroup,
		InvalidIdentifier,
		InvalidLogin,
		NotUniqueLogin,
		InvalidPhone,
		NotUniquePhone,
		InvalidEmail,
		NotUniqueEmail,
		ContactAlreadyExists,
		ContactConfirmationRequired,
		InvalidConfirmation,
		InvalidRdns,
		InvalidSerial,
		InvalidSyncOtp,
		InvalidToken,
		InvalidProfile,
		InvalidUri,
		InvalidAuthnMethods,
		InvalidAuthScheme,
		AuthnMethodNotConfirmed,
		InvalidParams,
		InvalidContactInfo,
		InvalidActivationCode,
		InvalidUserProperty,
		InvalidFilter,
		KeyAlreadyConfirmed,
		KinitAlreadyUsed,
		InvalidKeyId,
		KeyNotFound,
		RequestedUserNotFound,
		InvalidKeyState,
		InvalidProfileHmac,
		InvalidVerificationNonce,
		InvalidDeviceFingerprint,
		InvalidAlias,
		NotUniqueAlias,
		InvalidDeviceParams,
		InitializationKeyAlreadyExists
	}
}
