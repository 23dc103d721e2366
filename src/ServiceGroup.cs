/*
 * Pairs one voice service with its tags. Equality and hashing use only the service, so two groups
 * with different tags but the same service compare equal.
 */
using System;
using Ixrelio.Common.Enums;

public class ServiceGroup
{
    private readonly VoiceService type;
    private readonly ServiceItem[] items;

    public VoiceService Type
    {
        get
        {
            return type;
        }
    }

    public ServiceItem[] Items
    {
        get
        {
            return items;
        }
    }

    public ServiceGroup(VoiceService type, ServiceItem[] items)
    {
        this.type = type;
        this.items = items;
    }

    public override bool Equals(object obj)
    {
        // A bare VoiceService value also matches, so group.Equals(group.Type) is true.
        if (obj is VoiceService)
        {
            return ((VoiceService) obj) == Type;
        }

        return (obj is ServiceGroup) && ((ServiceGroup) obj).Type == Type;
    }

    protected bool EqualsGroup(ServiceGroup obj)
    {
        return Type == obj.Type;
    }

    public override int GetHashCode()
    {
        // Hashing the enum's integer keeps equal groups on equal hashes.
        return (int) Type;
    }

    public override string ToString()
    {
        return Type.ToString();
    }
}
