/*
 * Lets several callers change game speed at once. Each request is a ticket, and Time.timeScale is
 * the product of the factors of all tickets still held. Releasing a ticket recomputes that
 * product.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimescaleTicket {
    /// <summary>
    /// Shared by all tickets, so ids count up from 0 across every ticket created.
    /// </summary>
    private static uint nextId = 0;
    private uint id;
    private float factor = 1;

    public TimescaleTicket(float factor) {
        this.id = nextId;
        nextId++;

        this.factor = factor;
    }

    public float Id { get { return id; } }
    public float Factor { get { return factor; } }

    public string AsString() {
        return "[Id: " + id + " Factor: " + factor + "]";
    }
}

public static class TimescaleController
{
    private static List<TimescaleTicket> TicketList = new List<TimescaleTicket>();

    public static TimescaleTicket SetTimeScale(float factor) {
        TimescaleTicket ticket = new TimescaleTicket(factor);
        TicketList.Add(ticket);
        RecalculateTimescale();
        return ticket;
    }

    public static void ReleaseTimeScale(TimescaleTicket ticket) {
        // Tickets match by reference, so only the exact object returned by SetTimeScale is
        // removed.
        bool didExist = TicketList.Remove(ticket);
        if (!didExist) {
            Debug.LogWarning("TimescaleController: Attempted to remove a nonexistant timescale ticket: " + ticket.AsString());
            return;
        }

        RecalculateTimescale();
    }

    private static void RecalculateTimescale() {
        float timeScale = 1;
        foreach (TimescaleTicket ticket in TicketList) {
            // Example: SLOW (0.2) and FAST (5) held together give 1, while any STOP ticket forces
            // 0 until it is released.
            timeScale *= ticket.Factor;
        }

        Time.timeScale = timeScale;
        Time.fixedDeltaTime = 0.02f * timeScale;        /* scale the default fixed update of 50fps with the timescale */
    }
}
