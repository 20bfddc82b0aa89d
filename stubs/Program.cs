// A stand-in for the relay service and the devices behind it, not the service: see RelayStandIn.
IXVEVO.JamServices.Libraries.Wpp.Stubs.RelayStandIn.Create(args).Run();
