// Files that import only FC.DS / ZENLANIX.Net name these framework types unqualified.
global using DataStore = ZENLANIX.DS.DataStore;
global using DataStoreConfig = ZENLANIX.DS.DataStoreConfig;
global using Facade = ZENLANIX.Facade;
global using Coroutines = ZENLANIX.Coroutines;
