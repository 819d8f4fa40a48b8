/*
 * Declares an empty Web API action filter attribute, usable once per class or method.
 */
using System;
using System.Web.Http.Filters;

namespace NortaVio.DSS.SignatureServer.Web.Infrastructure
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class SkipModelValidationAttribute : ActionFilterAttribute
	{
	}
}
