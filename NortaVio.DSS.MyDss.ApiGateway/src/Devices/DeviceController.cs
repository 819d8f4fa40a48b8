/*
 * Exposes the HTTP endpoints for device registration, confirmation, listing, removal and QR-code
 * login. Each action passes its bound input to the matching DeviceManager method and maps the
 * MdagResult: a failure goes to CreateFaultResponse, and a success returns 200 with a payload.
 * Authentication runs from the attributes before the action body. Register and AddNewDevice use
 * service authentication. The others require a key of a given type, and some also require the key
 * to be in one of the allowed states, so a key's state decides which actions it may call.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using NortaVio.DSS.Common.UserManagementService;
using NortaVio.DSS.MyDss.ApiGateway.Authentication;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Infrastructure;
using Microsoft.Web.Http;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices
{
    /// <summary>
    /// Rest API контроллер для работы с устройствами
    /// </summary>
    [ApiVersion("1.0")]
    [ValidateModel]
    public class DeviceController : MdagApiController
    {
        /// <summary>
        /// The only collaborator, supplied through the constructor; every action delegates its work
        /// to it.
        /// </summary>
        private readonly DeviceManager deviceManager;
        
        /// <summary>
        /// Конструктор для Dependency Injection
        /// </summary>
        /// <param name="deviceManager"></param>
        public DeviceController(DeviceManager deviceManager)
        {
            this.deviceManager = deviceManager;
        }

        /// <summary>
        /// Инициализация устройства, проверка знания команды
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/devices", Name = "v1-devices-init")]
        [MdagServiceAuthenticate(MyDssResources.Usms)]
        [MdagRequest]
        public async Task<IHttpActionResult> Register(InitDeviceInput input)
        {
            MdagResult<RegisterDeviceOutput> result = await deviceManager.RegisterAsync(input);
            // The failure branch returns before Value is read, so Value is touched only on
            // success.
            if (!result.Succeeded) return CreateFaultResponse(result);
            // Only the Device part of RegisterDeviceOutput is sent to the client; any other fields
            // of the output are dropped.
            return Ok(result.Value.Device);
        }
        
        /// <summary>
        /// Инициализация устройства с полученным kinit, возможно, выполняющаяся через verifier 
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/devices/kinit", Name = "v1-devices-init-kinit")]
        [MdagAuthenticate(MyDssResources.Usms, KeyType = MyDssKeyTypes.Kinit)]
        [MdagRequest]
        public async Task<IHttpActionResult> RegisterWithKinit(InitDeviceInput input)
        {
            // Same input and response shape as Register, but the caller authenticates with a Kinit
            // key instead of service credentials, and the work goes to
            // CompleteDeviceInitializationAsync.
            MdagResult<RegisterDeviceOutput> result = await deviceManager.CompleteDeviceInitializationAsync(input);
            if (!result.Succeeded) return CreateFaultResponse(result);
            return Ok(result.Value.Device);
        }
        
        /// <summary>
        /// Подтверждение устройства 
        /// Ожидаемые состояния: New Or Reject
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/devices/confirm", Name = "v1-device-confirm")]
        [MdagAuthenticate(MyDssResources.Usms, NoBody = true, KeyType = MyDssKeyTypes.Kauth, 
            AllowedKeyStates = MyDssKeyState.New)]
        [MdagRequest]
        public async Task<IHttpActionResult> Confirm([MdagRequestInit] ConfirmDeviceInput input)
        {
            // NoBody = true on the attribute pairs with [MdagRequestInit] on the parameter;
            // Confirm, Get and CheckNewDeviceStatus are the only actions with both, and Confirm
            // admits only keys in the New state.
            MdagResult<GetNewDeviceStatusOutput> result = await deviceManager.ConfirmAsync(input);
            if (!result.Succeeded) return CreateFaultResponse(result);
            return Ok(result.Value.Device);
        }
        
        /// <summary>
        /// Верификация устройства 
        /// Ожидаемые состояния: DeviceVerifyAwait Or Reject
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/devices/verify", Name = "v1-device-verify")]
        [MdagAuthenticate(MyDssResources.Usms, KeyType = MyDssKeyTypes.Kauth, 
            AllowedKeyStates = MyDssKeyState.RegDevicePending)]
        [MdagRequest]
        public async Task<IHttpActionResult> Verify(VerifyDeviceInput input)
        {
            // Unlike Confirm, Verify takes a request body and admits only Kauth keys in the
            // RegDevicePending state.
            MdagResult<GetNewDeviceStatusOutput> result = await deviceManager.VerifyAsync(input);
            if (!result.Succeeded) return CreateFaultResponse(result);
            return Ok(result.Value.Device);
        }
        
       /// <summary>
        /// Возвращает все устройства отправителя команды аутентификации.
        /// </summary>
        [HttpGet]
        [Route("v{version:apiVersion}/devices/{kid?}", Name = "v1-device-get-all")] 
        [MdagAuthenticate(MyDssResources.Usms, KeyType = MyDssKeyTypes.Kauth, NoBody = true, 
                          AllowedKeyStates = MyDssKeyState.Confirmed 
                                             | MyDssKeyState.Remove 
                                             | MyDssKeyState.RegDevicePending)]
        [MdagRequest]
        public async Task<IHttpActionResult> Get([MdagRequestInit] GetDevicesInput input)
        {
            // The optional {kid?} segment lets both /devices and /devices/{kid} reach this GET.
            // The key states are combined as flags, so a key in any of Confirmed, Remove or
            // RegDevicePending passes. The whole output is returned rather than a single Device.
            MdagResult<GetDevicesOutput> result = await deviceManager.GetAsync(input);
            if (!result.Succeeded) return CreateFaultResponse(result);
            return Ok(result.Value);
        }
        
        /// <summary>
        /// Удаление устройств по списку kid в теле запроса
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/devices/delete", Name = "v1-devices-remove")]
        [MdagAuthenticate(MyDssResources.Usms, KeyType = MyDssKeyTypes.Kconf)]
        [MdagRequest]
        public async Task<IHttpActionResult> Remove(DeleteDeviceInput input)
        {
            // Non-generic MdagResult: it carries no value, so success is an empty 200. It needs a
            // Kconf key rather than Kauth.
            MdagResult result = await deviceManager.DeleteAsync(input);
            if (!result.Succeeded) return CreateFaultResponse(result);
            return Ok();
        }
        
        /// <summary>
        /// Добавление устройства для входа по QR-коду
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/devices/add", Name = "v1-device-add")]
        [MdagServiceAuthenticate(MyDssResources.Usms)]
        [MdagRequest]
        public async Task<IHttpActionResult> AddNewDevice(AddNewDeviceInput input)
        {
            // Starts the QR-login flow using service authentication, like Register. It returns the
            // new Device from RegisterDeviceOutput.
            MdagResult<RegisterDeviceOutput> result = await deviceManager.AddNewDeviceAsync(input);
            if (!result.Succeeded) return CreateFaultResponse(result);
            return Ok(result.Value.Device);
        }

        /// <summary>
        /// Проверка статуса устройства для входа по QR-кду
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/devices/check", Name = "v1-device-check-status")]
        [MdagAuthenticate(MyDssResources.Usms, KeyType = MyDssKeyTypes.Kauth, NoBody = true, 
            AllowedKeyStates = MyDssKeyState.NotConfirmed | MyDssKeyState.Confirmed)]
        [MdagRequest]
        public async Task<IHttpActionResult> CheckNewDeviceStatus([MdagRequestInit] GetNewDeviceStatusInput input)
        {
            // Admits Kauth keys that are either NotConfirmed or Confirmed.
            MdagResult<GetNewDeviceStatusOutput> result = await deviceManager.CheckNewDeviceStatus(input);
            if (!result.Succeeded) return CreateFaultResponse(result);
            return Ok(result.Value.Device);
        }
        
        /// <summary>
        /// Подтверждение входа по QR-коду
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/devices/approve", Name = "v1-device-approve")]
        [MdagAuthenticate(MyDssResources.Usms, KeyType = MyDssKeyTypes.Kconf)]
        [MdagRequest]
        public async Task<IHttpActionResult> ApproveNewDevice(ApproveDeviceInput input)
        {
            // Approve and Reject both need a Kconf key and return an empty 200 on success.
            MdagResult result = await deviceManager.ApproveNewDevice(input);
            if (!result.Succeeded) return CreateFaultResponse(result);
            return Ok();
        }
        
        /// <summary>
        /// Отклонение входа по QR-коду
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/devices/reject", Name = "v1-device-reject")]
        [MdagAuthenticate(MyDssResources.Usms, KeyType = MyDssKeyTypes.Kconf)]
        [MdagRequest]
        public async Task<IHttpActionResult> RejectNewDevice(RejectDeviceInput input)
        {
            // Mirrors ApproveNewDevice; only the manager method differs.
            MdagResult result = await deviceManager.RejectNewDevice(input);
            if (!result.Succeeded) return CreateFaultResponse(result);
            return Ok();
        }
    }
}
