/*
 * Locks rotation about chosen axes by zeroing the matching inverse inertia components, so impulses
 * give no angular velocity there. Each matching entity is changed once, because its lock request
 * component is removed afterwards and later updates no longer match it.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Physics;

//https://forum.unity.com/threads/is-there-a-quick-way-to-lock-a-single-axis-when-working-with-physics-rigidbodies-and-constraints-are-not-really-useable.475043/

[RequireMatchingQueriesForUpdate]
public partial class ECSInverseInertiaSystem : SystemBase {
   private ECSFragmentManagerSystem ECSFragmentManagerSystemRef;

   protected override void OnCreate() {
      base.OnCreate();
      ECSFragmentManagerSystemRef = World.GetExistingSystemManaged<ECSFragmentManagerSystem>();
   }

   protected override void OnUpdate() {
      EntityCommandBuffer cmdBuffer = new EntityCommandBuffer(Allocator.Temp);
      Entities.ForEach((ref PhysicsMass physicsMass, Entity entity, in ECSInverseInertiaComponentData inverseInertia) => {
         if (inverseInertia.LockX) {
            physicsMass.InverseInertia.x = 0f;
         }
         if (inverseInertia.LockY) {
            physicsMass.InverseInertia.y = 0f;
         }
         if (inverseInertia.LockZ) {
            physicsMass.InverseInertia.z = 0f;
         }
         // Removal is recorded, not done directly, because structural changes aren't allowed while
         // iterating; the playback below applies it.
         cmdBuffer.RemoveComponent<ECSInverseInertiaComponentData>(entity);
      }).Run();
      cmdBuffer.Playback(EntityManager);
      cmdBuffer.Dispose();
   }
}
