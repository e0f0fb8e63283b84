/*
 * Component holding four Entity references, each Entity.Null until assigned.
 */
using System;
using Unity.Entities;

[Serializable]
public struct ECSReferenceEntitiesComponentData : IComponentData
{
    public Entity ReferenceA;
    public Entity ReferenceB;
    public Entity ReferenceC;
    public Entity ReferenceD;
}
