/*
 * Converts an arena to and from a versioned binary record, and then back into live nav-node
 * references. The arena constructor captures both the live node lists and a serializable record
 * for each node. The reader constructor restores only the records and leaves Nodes and
 * TriggerNodes empty until Init looks up each record's Id through the game instance. Write emits a
 * version, the id, the state and two counted node-record lists, and the reader accepts both the
 * byte-count layout of version 1 and the ushort-count layout used since.
 */
using System.Collections.Generic;
using System.IO;

public class IOArena
{
    const ushort VERSION = 2;

    public IOArena(Arena arena)
    {
        ID = (byte)arena.ID;
        State = (byte)arena.State;
       

        IONodes = new List<IONavNode>();
        foreach (var n in arena.Nodes)
        {
            IONodes.Add(new IONavNode(n));
        }

        IOTriggerNodes = new List<IONavNode>();
        foreach (var n in arena.TriggerNodes)
        {
            IOTriggerNodes.Add(new IONavNode(n));
        }

        Nodes = new List<NavNode>(arena.Nodes);
        TriggerNodes = new List<NavNode>(arena.TriggerNodes);
    }

    /// <summary>
    /// The copy gets new lists, but the lists hold the same node and record objects as the source,
    /// so changing an element is visible through both instances.
    /// </summary>
    public IOArena(IOArena other)
    {
        ID = other.ID;
        State = other.State;
        
        IONodes = new List<IONavNode>(other.IONodes);
        IOTriggerNodes = new List<IONavNode>(other.IOTriggerNodes);
        
        Nodes = new List<NavNode>(other.Nodes);
        TriggerNodes = new List<NavNode>(other.TriggerNodes);
    }

    public IOArena(BinaryReader reader)
    {
        ushort version = reader.ReadUInt16();
        ID = reader.ReadByte();
        State = reader.ReadByte();

        // Version 1 stored each list count as one byte, and later versions store a ushort, which
        // matches Write. A version-1 count of 200 reads one byte, while the same count in version
        // 2 reads two bytes.
        int arrayLength = version == 1 ? reader.ReadByte() : reader.ReadUInt16();
        IONodes = new List<IONavNode>();
        for (int i = 0; i < arrayLength; ++i)
        {
            IONodes.Add(new IONavNode(reader));
        }
        arrayLength = version == 1 ? reader.ReadByte() : reader.ReadUInt16();
        IOTriggerNodes = new List<IONavNode>();
        for (int i = 0; i < arrayLength; ++i)
        {
            IOTriggerNodes.Add(new IONavNode(reader));
        }
        // These stay empty here, and Init fills them once a game instance exists to resolve the
        // ids.
        Nodes = new List<NavNode>();
        TriggerNodes = new List<NavNode>();
    }

    public byte ID { get; private set; }
    public byte State { get; private set; }
   
    public List<IONavNode> IONodes { get; private set; }
    public List<IONavNode> IOTriggerNodes { get; private set; }
   
    public List<NavNode> Nodes { get; private set; }
    public List<NavNode> TriggerNodes { get; private set; }

    public void Write(BinaryWriter writer)
    {
        writer.Write(VERSION);
        writer.Write(ID);
        writer.Write(State);
        
        // The count is cast to ushort to match the version-2 reader, so the format holds at most
        // 65535 nodes per list.
        writer.Write((ushort)IONodes.Count);
        foreach(var node in IONodes)
        {
            node.Write(writer);
        }
        writer.Write((ushort)IOTriggerNodes.Count);
        foreach(var node in IOTriggerNodes)
        {
            node.Write(writer);
        }
    }

    /// <summary>
    /// Init appends without clearing, so a second call adds every resolved node again. A record
    /// whose Id finds no nav node is skipped, so Nodes can end up shorter than IONodes.
    /// </summary>
    public void Init(GameInstance game)
    {
        foreach(var node in IONodes)
        {
            var n = game.GetNavNode(node.Id);
            if (n != null)
            {
                Nodes.Add(n);
            }
        }
        foreach (var node in IOTriggerNodes)
        {
            var n = game.GetNavNode(node.Id);
            if (n != null)
            {
                TriggerNodes.Add(n);
            }
        }
    }
}
