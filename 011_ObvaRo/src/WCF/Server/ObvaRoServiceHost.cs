/*
 * A ServiceHost that adds one ObvaRoWCFInstanceProvider, built for the given device, to every
 * implemented contract, and rejects a null device.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace ObvaRo.WCF.Server
{
	public class ObvaRoServiceHost : ServiceHost
	{
		public ObvaRoServiceHost(ObvaRo3.IObvaRo3 obvaRo, Type serviceType, params Uri[] baseAddresses) : base(serviceType, baseAddresses)
		{
			if (obvaRo == null)
			{
				throw new ArgumentException("obvaRo");
			}
			var instanceProvider = new ObvaRoWCFInstanceProvider(obvaRo);
			foreach (ContractDescription description in ImplementedContracts.Values)
			{
				description.Behaviors.Add(instanceProvider);
			}
		}
	}
}
