/*
 * Initialize adopts the Facade's current emitter and hooks Update to "OnUpdate". Subclass
 * overrides must call the base first, before they use the emitter.
 */
namespace ZENLANIX
{
    public abstract class Manager
    {
        public EventEmitter emitter;

        public virtual void Initialize(Facade facade, FacadeConfig config)
        {
            emitter = facade.emitter;
            emitter.On("OnUpdate", Update);
        }

        public virtual void Update() { }

        public virtual void Dispose() { }
    }
}
