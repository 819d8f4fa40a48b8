/*
 * Exposes the gateway's device operations as thin wrappers over a user-management client: listing,
 * registration, initialization, confirmation, verification, approval, rejection and deletion. Each
 * public method gets a client from its request through the inherited GetUmsClient and makes one
 * client call. It then maps any reply into a DTO and wraps it with Then(Succeeded). Failures come
 * back as results, not exceptions. An MdagResultException yields the result it carries, converted
 * to the method's result type. Any other exception becomes InternalError with the exception
 * message.
 */
using NortaVio.DSS.Common.UserManagementService;
using NortaVio.DSS.Common.UserManagementService.AuthDataInfos;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Common.Clients;
using NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices
{
	public class DeviceManager : MdagManager
	{
		private readonly IUserStore userStore;
		public DeviceManager(IUserStore userStore,
			Configuration.MdagConfigurationManager configurationManager) : base(configurationManager)
		{
			this.userStore = userStore;
		}


		/// <summary>
		/// Lists the caller's devices, built from the keys in its auth-token info and optionally
		/// narrowed to one kid.
		/// </summary>
		public async Task<MdagResult<GetDevicesOutput>> GetAsync(GetDevicesInput input)
		{
			try
			{
				var client = this.GetUmsClient(input);
				var userInfo = await client.GetUserMyDssAuthTokenInfo();

				// If the token info or its key list is null, the chain yields an empty list, so a
				// successful result carries an empty Devices list instead of null.
				var devices = userInfo?.Keys?.Where(x =>
					{
						// A null or empty kid turns the filter off and keeps every key. Otherwise
						// matching ignores case under the current culture, so a request kid of
						// "ab12" selects a key whose Kid is "AB12".
						if (string.IsNullOrEmpty(input.kid))
							return true;
						else
							return x.Kid.Equals(input.kid, StringComparison.CurrentCultureIgnoreCase);
					}).Select(KeyInfoToDto)
					.ToList() ?? new List<DeviceInfoDto>(0);

				return new GetDevicesOutput
				{
					Devices = devices
				}.Then(Succeeded);
			}
			catch (MdagResultException e)
			{
				// The error result carried by the exception is passed back, converted with OfType
				// to this method's result type.
				return e.MdagResult.OfType<GetDevicesOutput>();
			}
			catch (Exception e)
			{
				// Any other failure is reported as InternalError, keeping only the exception
				// message.
				return new MdagResult<GetDevicesOutput>(MdagErrorCodes.InternalError, e.Message);
			}
		}

		/// <summary>
		/// Sends a self-registration request built from the input. This is the only registration
		/// path that forwards UserName and Alias.
		/// </summary>
		public async Task<MdagResult<RegisterDeviceOutput>> RegisterAsync(InitDeviceInput input)
		{
			try
			{
				var client = this.GetUmsClient(input);

				var res = await client.SelfRegMyDssUser(new MyDssSelfRegRequest
				{
					AppVersion = input.AppVersion,
					DeviceFingerprint = input.DeviceFingerprint,
					DeviceModel = input.DeviceModel,
					DeviceName = input.DeviceName,
					Locale = input.Locale,
					OsType = input.OsType,
					OsVersion = input.OsVersion,
					PushAddress = input.PushAddress,
					TimeZoneUTCOffset = input.TimeZoneUtcOffset,
					UserName = input.UserName,
					PublicKey = input.PublicKey,
					Alias = input.Alias
				});

				// The reply's KeyInfo goes through the full mapper, so the output includes key
				// material such as the encrypted blobs and the seed.
				return new RegisterDeviceOutput
				{
					Device = CreatedKeyInfoToDto(res.KeyInfo)
				}.Then(Succeeded);
			}
			catch (MdagResultException e)
			{
				return e.MdagResult.OfType<RegisterDeviceOutput>();
			}
			catch (Exception e)
			{
				return new MdagResult<RegisterDeviceOutput>(MdagErrorCodes.InternalError, e.Message);
			}
		}

		/// <summary>
		/// Takes the same input type as RegisterAsync, but the request omits UserName and Alias and
		/// carries only device details and the public key.
		/// </summary>
		public async Task<MdagResult<RegisterDeviceOutput>> CompleteDeviceInitializationAsync(InitDeviceInput input)
		{
			try
			{
				var client = this.GetUmsClient(input);
				var res = await client.CompleteMyDssDeviceInitialization(new MyDssRegDeviceRequest
				{
					AppVersion = input.AppVersion,
					DeviceFingerprint = input.DeviceFingerprint,
					DeviceModel = input.DeviceModel,
					DeviceName = input.DeviceName,
					Locale = input.Locale,
					OsType = input.OsType,
					OsVersion = input.OsVersion,
					PushAddress = input.PushAddress,
					TimeZoneUTCOffset = input.TimeZoneUtcOffset,
					PublicKey = input.PublicKey
				});
				return new RegisterDeviceOutput
				{
					Device = CreatedKeyInfoToDto(res.KeyInfo)
				}.Then(Succeeded);
			}
			catch (MdagResultException e)
			{
				return e.MdagResult.OfType<RegisterDeviceOutput>();
			}
			catch (Exception e)
			{
				return new MdagResult<RegisterDeviceOutput>(MdagErrorCodes.InternalError, e.Message);
			}
		}

		/// <summary>
		/// The confirm call takes no arguments, so the input contributes only what GetUmsClient
		/// reads from it. The reply is mapped without key material.
		/// </summary>
		public async Task<MdagResult<GetNewDeviceStatusOutput>> ConfirmAsync(ConfirmDeviceInput input)
		{
			try
			{
				var client = this.GetUmsClient(input);
				var res = await client.ConfirmMyDssDevice();

				return new GetNewDeviceStatusOutput
				{
					Device = KeyInfoToDto(res)
				}.Then(Succeeded);
			}
			catch (MdagResultException e)
			{
				return e.MdagResult.OfType<GetNewDeviceStatusOutput>();
			}
			catch (Exception e)
			{
				return new MdagResult<GetNewDeviceStatusOutput>(MdagErrorCodes.InternalError, e.Message);
			}
		}

		/// <summary>
		/// Forwards the profile HMAC and nonce unchanged, and maps the returned key info the same
		/// way as ConfirmAsync.
		/// </summary>
		public async Task<MdagResult<GetNewDeviceStatusOutput>> VerifyAsync(VerifyDeviceInput input)
		{
			try
			{
				var client = this.GetUmsClient(input);
				var res = await client.VerifyMyDssDevice(new MyDssVerifyKeyRequest
				{
					ProfileHmac = input.ProfileHmac,
					Nonce = input.Nonce
				});
				return new GetNewDeviceStatusOutput
				{
					Device = KeyInfoToDto(res)
				}.Then(Succeeded);
			}
			catch (MdagResultException e)
			{
				return e.MdagResult.OfType<GetNewDeviceStatusOutput>();
			}
			catch (Exception e)
			{
				return new MdagResult<GetNewDeviceStatusOutput>(MdagErrorCodes.InternalError, e.Message);
			}
		}

		/// <summary>
		/// Deletes the key named by input.Kid. A success carries no payload.
		/// </summary>
		public async Task<MdagResult> DeleteAsync(DeleteDeviceInput input)
		{
			try
			{
				var client = this.GetUmsClient(input);

				await client.DeleteMyDssKey(input.Kid);

				return Succeeded();
			}
			catch (MdagResultException e)
			{
				return e.MdagResult;
			}
			catch (Exception e)
			{
				return new MdagResult(MdagErrorCodes.InternalError, e.Message);
			}
		}

		/// <summary>
		/// Works like RegisterAsync, except that input.Uid is sent as UserIdentifier and no
		/// UserName or Alias is sent.
		/// </summary>
		public async Task<MdagResult<RegisterDeviceOutput>> AddNewDeviceAsync(AddNewDeviceInput input)
		{
			try
			{
				var client = this.GetUmsClient(input);

				var res = await client.AddNewMyDssDevice(new MyDssRegNewDeviceRequest
				{
					AppVersion = input.AppVersion,
					DeviceFingerprint = input.DeviceFingerprint,
					DeviceModel = input.DeviceModel,
					DeviceName = input.DeviceName,
					Locale = input.Locale,
					OsType = input.OsType,
					OsVersion = input.OsVersion,
					PushAddress = input.PushAddress,
					TimeZoneUTCOffset = input.TimeZoneUtcOffset,
					UserIdentifier = input.Uid,
					PublicKey = input.PublicKey
				});

				return new RegisterDeviceOutput
				{
					Device = CreatedKeyInfoToDto(res.KeyInfo)
				}.Then(Succeeded);
			}
			catch (MdagResultException e)
			{
				return e.MdagResult.OfType<RegisterDeviceOutput>();
			}
			catch (Exception e)
			{
				return new MdagResult<RegisterDeviceOutput>(MdagErrorCodes.InternalError, e.Message);
			}
		}

		public async Task<MdagResult<GetNewDeviceStatusOutput>> CheckNewDeviceStatus(GetNewDeviceStatusInput input)
		{
			try
			{
				var client = this.GetUmsClient(input);
				var res = await client.CheckNewMyDssDeviceStatus();

				// Only Kid and State come from the status reply. Every other DeviceInfoDto field
				// keeps its default: null, 0 or false.
				return new GetNewDeviceStatusOutput
				{
					Device = new DeviceInfoDto
					{
						Kid = res.Kid,
						State = res.State
					}
				}.Then(Succeeded);
			}
			catch (MdagResultException e)
			{
				return e.MdagResult.OfType<GetNewDeviceStatusOutput>();
			}
			catch (Exception e)
			{
				return new MdagResult<GetNewDeviceStatusOutput>(MdagErrorCodes.InternalError, e.Message);
			}
		}

		/// <summary>
		/// Forwards input.Kid to the approve call. A success carries no payload.
		/// </summary>
		public async Task<MdagResult> ApproveNewDevice(ApproveDeviceInput input)
		{
			try
			{
				var client = this.GetUmsClient(input);
				await client.ApproveMyDssNewDevice(input.Kid);
				return Succeeded();
			}
			catch (MdagResultException e)
			{
				return e.MdagResult;
			}
			catch (Exception e)
			{
				return new MdagResult(MdagErrorCodes.InternalError, e.Message);
			}
		}

		/// <summary>
		/// Mirrors ApproveNewDevice, but calls reject with the same Kid.
		/// </summary>
		public async Task<MdagResult> RejectNewDevice(RejectDeviceInput input)
		{
			try
			{
				var client = this.GetUmsClient(input);
				await client.RejectMyDssNewDevice(input.Kid);
				return Succeeded();
			}
			catch (MdagResultException e)
			{
				return e.MdagResult;
			}
			catch (Exception e)
			{
				return new MdagResult(MdagErrorCodes.InternalError, e.Message);
			}
		}

		/// <summary>
		/// Full mapping used for every registration-style reply. It copies identity, key material
		/// (public key, encrypted blobs, seed), the validity window, state, the activation and
		/// nonce flags, and the service URL.
		/// </summary>
		private DeviceDto CreatedKeyInfoToDto(MyDssCreatedKeyInfo keyInfo)
		{
			return new DeviceDto
			{
				Uid = keyInfo.Uid,
				Kid = keyInfo.Kid,

				EncryptedBlobs = keyInfo.EncryptedBlobs,
				PublicKey = keyInfo.PublicKey,
				Seed = keyInfo.Seed,

				NotAfter = keyInfo.NotAfter,
				NotBefore = keyInfo.NotBefore,
				State = keyInfo.State,
				ActivationRequired = keyInfo.ActivationRequired,
				ServiceUrl = keyInfo.ServiceUrl,
				UserName = keyInfo.UserName,
				Alias = keyInfo.Alias,
				NonceRequired = keyInfo.NonceRequired
			};
		}

		/// <summary>
		/// Narrower mapping used for listing, confirmation and verification. It adds the profile
		/// and device name but carries no key material.
		/// </summary>
		private DeviceInfoDto KeyInfoToDto(MyDssKeyInfo keyInfo)
		{
			return new DeviceInfoDto
			{
				Kid = keyInfo.Kid,
				Uid = keyInfo.Uid,
				DeviceName = keyInfo.DeviceName,
				State = keyInfo.State,
				NotBefore = keyInfo.NotBefore,
				NotAfter = keyInfo.NotAfter,
				Profile = keyInfo.Profile,
				UserName = keyInfo.UserName,
				NonceRequired = keyInfo.NonceRequired
			};
		}
	}
}
