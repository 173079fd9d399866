/*
 * Groups the startup settings: a server URL plus the data store, net events, UI and scene configs,
 * each created non-null by default.
 */
namespace ZENLANIX
{
    public class FacadeConfig
    {
        public string serverUrl = string.Empty; 
        public DS.DataStoreConfig dsConfig = new DS.DataStoreConfig();
        public Net.NetEventsConfig netConfig = new Net.NetEventsConfig();
        public UI.UIConfig uiConfig = new UI.UIConfig();
        public Scene.SceneConfig sceneConfig = new Scene.SceneConfig();

    }
}
