// Funciones JavaScript que llaman los componentes.
window.M7 = window.M7 || {};

// Deja arrastrar la lista con el dedo o el ratón para desplazarla (una vez por elemento).
// Un arrastre corto sigue siendo un toque: el clic llega a la fila.
M7.makeDragScrollFriendly = function (selector) {
    const el = document.querySelector(selector);
    if (!el || el.dataset.m7Drag) return;
    el.dataset.m7Drag = "1";

    let inicioY = 0, scrollInicio = 0, arrastrando = false, movido = false;

    el.addEventListener("pointerdown", e => {
        if (e.pointerType === "mouse" && e.button !== 0) return;
        arrastrando = true; movido = false;
        inicioY = e.clientY; scrollInicio = el.scrollTop;
    });
    el.addEventListener("pointermove", e => {
        if (!arrastrando) return;
        const dy = e.clientY - inicioY;
        if (!movido && Math.abs(dy) < 6) return;
        movido = true;
        el.classList.add("dragging");
        el.scrollTop = scrollInicio - dy;
    });
    const fin = () => { arrastrando = false; el.classList.remove("dragging"); };
    el.addEventListener("pointerup", fin);
    el.addEventListener("pointerleave", fin);
    el.addEventListener("pointercancel", fin);
    // Tras un arrastre, el clic no cambia el estado de la fila.
    el.addEventListener("click", e => { if (movido) { e.stopPropagation(); e.preventDefault(); movido = false; } }, true);
};
