/*
 * Each LateUpdate copies an ECS entity's world position and rotation onto this GameObject. The
 * object destroys itself once the entity no longer exists or has no LocalToWorld.
 */
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

public class FollowEntity : MonoBehaviour
{
    public Entity EntityRef;

    void LateUpdate()
    {
        if (World.DefaultGameObjectInjectionWorld.EntityManager.Exists(EntityRef))
        {
            if (World.DefaultGameObjectInjectionWorld.EntityManager.HasComponent<LocalToWorld>(EntityRef))
            {
                var entityTrans = World.DefaultGameObjectInjectionWorld.EntityManager.GetComponentData<LocalToWorld>(EntityRef);
                this.transform.position = entityTrans.Position;
                this.transform.rotation = entityTrans.Rotation;
                return;
            }
        }

        // This is reached only when the entity is gone or lacks LocalToWorld.
        Destroy(this.gameObject);
    }
}
