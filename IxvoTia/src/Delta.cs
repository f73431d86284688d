using Acheron;
using System.Collections.Generic;

namespace IxvoTia;

/// <summary>
/// One answer of the account service's syncData: every row changed since the last checkpoint,
/// decoded per table, and the server time that becomes the next checkpoint.
/// </summary>
public sealed class Delta
{
    public readonly Date serverTime;

    public List<Assistant> assistants = [];
    public List<Call> calls = [];
    public List<Contact> contacts = [];
    public List<DaltaliaDeleted> deletions = [];
    public List<Message> messages = [];
    public List<Schedule> schedules = [];
    public List<ServerCard> serverCards = [];
    /// <summary>
    /// Directives for the devices ("todo"), run by ToDoObserver; userTodos are the user's own to-dos.
    /// </summary>
    public List<DirectiveStruct> todos = [];
    public List<TodoItem> userTodos = [];
    public List<User> users = [];
    public List<Voice> voices = [];

    public Delta(Date serverTime)
    {
        this.serverTime = serverTime;
    }
}
