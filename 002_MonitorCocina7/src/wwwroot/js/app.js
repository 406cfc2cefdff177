// M7.makeDragScrollFriendly(selector): arrastrar la lista para desplazarla (lo llaman las vistas tras cada render).
// Traído del <script> de Comandas.razor, que Blazor no ejecuta dentro de un componente.
window.M7 = window.M7 || {};
window.M7.makeDragScrollFriendly = (selector) => {
  document.querySelectorAll(selector).forEach(el => {
    if (el.__dragInit) return;
    el.__dragInit = true;

    const TH_MOVE   = 4;
    const TH_SCROLL = 2;

    let pointerDown = false;
    let dragging = false;
    let cancelNextClick = false;
    let startY = 0;
    let startScrollTop = 0;
    let pointerId = null;

    const onPointerDown = (e) => {
      e.stopPropagation();
      pointerDown = true;
      dragging = false;
      cancelNextClick = false;
      startY = e.clientY;
      startScrollTop = el.scrollTop;
    };

    const onPointerMove = (e) => {
      e.stopPropagation();
      if (!pointerDown) return;
      const dy = e.clientY - startY;

      if (e.pointerType === 'mouse' && !dragging && Math.abs(dy) > TH_MOVE) {
        dragging = true;
        pointerId = e.pointerId;
        el.classList.add('dragging');
        el.setPointerCapture && el.setPointerCapture(pointerId);
        document.body.style.userSelect = 'none';
        document.body.style.cursor = 'grabbing';
      }

      if (dragging) {
        el.scrollTop = startScrollTop - dy;
        e.preventDefault();
      }
    };

    const endDrag = (e) => {
      e.stopPropagation();
      if (!pointerDown) return;
      pointerDown = false;

      const scrolled = Math.abs(el.scrollTop - startScrollTop) > TH_SCROLL;
      cancelNextClick = scrolled;

      if (dragging) {
        dragging = false;
        el.classList.remove('dragging');
        if (pointerId != null) {
          el.releasePointerCapture && el.releasePointerCapture(pointerId);
          pointerId = null;
        }
        document.body.style.userSelect = '';
        document.body.style.cursor = '';
      }
    };

    const onClick = (e) => {
      if (cancelNextClick) {
        cancelNextClick = false;
        e.stopPropagation();
        e.preventDefault();
      }
    };

    el.addEventListener('pointerdown', onPointerDown, { passive: true });
    el.addEventListener('pointermove',  onPointerMove,  { passive: false });
    el.addEventListener('pointerup',    endDrag);
    el.addEventListener('pointercancel',endDrag);
    el.addEventListener('pointerleave', endDrag);
    el.addEventListener('click', onClick, true);
  });
  return true;
};
