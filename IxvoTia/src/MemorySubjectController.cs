/*
 * Memory store controller contract, taking one memory, a read-only list, or a single string to
 * clear all, plus move or copy modes.
 */
using System.Collections.Generic;
namespace IxvoTia;

public interface MemorySubjectController
{
    MemoryStore store { get; set; }
    void forgetMemory(string memory);
    void forgetMemories(IReadOnlyList<string> memories);
    void clearAllMemories(string allMemories);
    void removeKnowledgeSource(KnowledgeSource source);
}

public enum MemoryTransferMode
{
    move = 0,
    copy = 1,
}
