/*
 * Checklist steps, numbered zero to seven in the listed order.
 */
namespace IxvoTia;

public enum ChecklistStep
{
    notifications = 0,
    outbound = 1,
    callAnswering = 2,
    introduceDaltalia = 3,
    pronunciation = 4,
    people = 5,
    connectors = 6,
    email = 7,
}
