// Tresi names the discovered connection's data by its simple name in most files and in full in
// ExploreJSProxyView.fs.cs: both mean one type.
global using ConnectionInfo = BraviNo.BraviNoHost.ContractInspection.Data.ConnectionInfo;
