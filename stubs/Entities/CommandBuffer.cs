// Stand-in for Unity.Entities (Entities 1.0): EntityCommandBuffer (recorded changes, applied by Playback).
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    public enum PlaybackPolicy { SinglePlayback, MultiPlayback }

    /// <summary>Records structural changes; copies share the command list. Commands on entities that died meanwhile are skipped.</summary>
    public struct EntityCommandBuffer : IDisposable
    {
        sealed class Commands { internal readonly List<Action<EntityManager>> List = new List<Action<EntityManager>>(); }
        readonly Commands m_Commands;

        public EntityCommandBuffer(Allocator allocator) : this(allocator, PlaybackPolicy.SinglePlayback) { }
        /// <summary>
        /// Both arguments are ignored, so a SinglePlayback buffer can be played back again and
        /// replays every command. In Unity, a second playback of such a buffer throws.
        /// </summary>
        public EntityCommandBuffer(Allocator allocator, PlaybackPolicy playbackPolicy) { m_Commands = new Commands(); }

        void Add(Action<EntityManager> command) => m_Commands.List.Add(command);

        public void DestroyEntity(Entity e) => Add(em => em.DestroyEntity(e));
        public void AddComponent<T>(Entity e, T component) where T : struct => Add(em => { if (em.Exists(e)) em.AddComponentData(e, component); });
        public void SetComponent<T>(Entity e, T component) where T : struct => Add(em => { if (em.Exists(e)) em.SetComponentData(e, component); });
        public void RemoveComponent<T>(Entity e) => Add(em => em.RemoveComponent<T>(e));
        public void AddSharedComponent<T>(Entity e, T component) where T : struct => Add(em => { if (em.Exists(e)) em.AddSharedComponent(e, component); });

        /// <summary>Applies the commands in recording order.</summary>
        public void Playback(EntityManager entityManager)
        {
            var list = m_Commands.List;
            for (int i = 0; i < list.Count; i++) list[i](entityManager);
        }

        /// <summary>
        /// Frees nothing, and the shared list stays usable. In Unity, a disposed buffer can no
        /// longer record or play back.
        /// </summary>
        public void Dispose() { }

        public ParallelWriter AsParallelWriter() => new ParallelWriter(this);

        /// <summary>Same commands with a sort key (ignored: everything runs on one thread, in order).</summary>
        public struct ParallelWriter
        {
            EntityCommandBuffer m_Buffer;
            internal ParallelWriter(EntityCommandBuffer buffer) { m_Buffer = buffer; }
            public void DestroyEntity(int sortKey, Entity e) => m_Buffer.DestroyEntity(e);
            public void AddComponent<T>(int sortKey, Entity e, T component) where T : struct => m_Buffer.AddComponent(e, component);
            public void SetComponent<T>(int sortKey, Entity e, T component) where T : struct => m_Buffer.SetComponent(e, component);
            public void RemoveComponent<T>(int sortKey, Entity e) => m_Buffer.RemoveComponent<T>(e);
        }
    }
}
