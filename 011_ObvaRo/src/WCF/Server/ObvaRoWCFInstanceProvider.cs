/*
 * Gives WCF a single service object, chosen from the device type when the provider is built and
 * returned for every instance context. All sessions therefore share that object and its session
 * lists. As a contract behavior, it installs itself as the dispatcher's instance provider.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ObvaRo.WCF.Server
{

	public class ObvaRoWCFInstanceProvider : IInstanceProvider, IContractBehavior
	{
		protected ObvaRo3WCFService service;

		public ObvaRoWCFInstanceProvider(ObvaRo3.IObvaRo3 obvaRo)
		{
			if (obvaRo == null)
			{
				throw new ArgumentException("obvaro");
			}
			// A device implementing the ObvaRo4_III interface gets the ObvaRo4 service; any
			// other device falls back to the ObvaRo3 service.
			if (obvaRo is ObvaRo4.IObvaRo4_III)
			{
				service = new ObvaRo4WCFService((ObvaRo4.IObvaRo4_III)obvaRo);
			}
			else
			{
				service = new ObvaRo3WCFService(obvaRo); 
			}
		}
		#region IInstanceProvider Members
		public object GetInstance(InstanceContext instanceContext, Message message)
		{
			return GetInstance(instanceContext);
		}

		public object GetInstance(InstanceContext instanceContext)
		{
			return service;
		}

		/// <summary>
		/// Nothing is released here, so the shared service object outlives every session.
		/// </summary>
		public void ReleaseInstance(InstanceContext instanceContext, object instance)
		{
		}

		#endregion

		#region IContractBehavior Members
		public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint,
										ClientRuntime clientRuntime)
		{
		}

		public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
		{
			dispatchRuntime.InstanceProvider = this;
			// With this set to false, WCF does not close the session when the client stops
			// sending; the service decides when the session ends.
			dispatchRuntime.AutomaticInputSessionShutdown = false;
		}

		public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
		{
		}
		#endregion
	}
}
