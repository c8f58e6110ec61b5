// Tresi names the discovered connection's data by its simple name in most files and in full in
// ExploreJSProxyMessage.cs: both mean one type.
global using ConnectionInfo = BraviNo.BraviNoHost.ContractInspection.Data.ConnectionInfo;
